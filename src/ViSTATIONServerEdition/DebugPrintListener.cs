/*
 * Callback that receives one line of diagnostic text to show.
 */
namespace ViSTATIONServerEdition
{
    public delegate void DebugPrintListener(string text);
}
