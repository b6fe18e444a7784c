// Stand-in for the ViSTATION server, the maker's Java application, which can't be had here.
// It has no licence, so it runs in demo mode: it names its building control system and ends
// with exit code 0 when MainWindow.KillJavaApp sends it windows.shutdown on 127.0.0.1:3035.
import com.sun.net.httpserver.HttpServer;
import java.net.InetSocketAddress;
import java.nio.charset.StandardCharsets;

public class ViStationServer {
    public static void main(String[] args) throws Exception {
        HttpServer server = HttpServer.create(new InetSocketAddress("127.0.0.1", 3035), 0);
        server.createContext("/text", exchange -> {
            String body = new String(exchange.getRequestBody().readAllBytes(), StandardCharsets.UTF_8);
            boolean shutdown = exchange.getRequestMethod().equals("POST")
                    && body.matches("(?s).*\"command\"\\s*:\\s*\"windows\\.shutdown\".*");
            exchange.sendResponseHeaders(shutdown ? 200 : 400, -1);
            exchange.close();
            if (shutdown) {
                System.exit(0);
            }
        });
        server.start();
        System.out.println("BuildingControlSystem=KNX DEMO");
    }
}
