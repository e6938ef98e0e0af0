/*
 * Mutable result record that starts negative, with code -1, an unknown-reason message and empty
 * status, until callers overwrite its fields.
 */
namespace MonitoringControls.Data
{
  public class WSWelriLorMTAnsw {
    public bool isNegative;
    public int code;
    public string message;
    public string dataNodeName;
    public string status;
    public object tag;
    public WSWelriLorMTAnsw() {
      isNegative = true;
      code = -1;
      message = "Unknown reason.";
      status = "";
    }
  }
}
