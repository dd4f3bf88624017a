 /*
  * Static, settable defaults passed into each new PipeClient; timeout is milliseconds.
  */
 namespace Swift.Service.API.Configurate {
    public class Config {
        public static string PipeNameServer { get; set; } = "SwiftlyLinkPipe";

        public static int TimeoutConnection { get; set; } = 1000;

    }
}
