/*
 * Holds the server base URL, read from GAME_SERVER_URL with a fixed fallback, and the HTTP OK
 * code.
 */
namespace Resources.Scripts.Server {
    public class ServerSettings {
        public static long HTTP_OK = 200;
        public static readonly string SERVER_URL = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://203.0.113.10:8080";
    }
}
