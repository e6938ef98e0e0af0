using System;
using System.Text.RegularExpressions;

namespace MonitoringControls.Data
{

  public static class Utils
  {
    public static string GenerateUID()
    {
      long rv = 1;
      // Multiplies the 16 GUID bytes each plus one, letting the long overflow and wrap, then
      // subtracts the current ticks; the result is not guaranteed unique.
      foreach (byte b in Guid.NewGuid().ToByteArray()) rv *= b + 1;
      return string.Format("{0:x}", rv - DateTime.Now.Ticks).ToUpper();
    }

    public static string ReplaceDOCTYPEinXML(string inputXML)
    {
      string xml = inputXML;
      if (string.IsNullOrEmpty(xml)) return xml;
      //DOCTYPEの記述があったら消しちゃう
      if (inputXML.IndexOf("<!DOCTYPE") > -1)
      {
        //regxで削っていかないとアカン。。
        Regex r = new Regex("(<!DOCTYPE)[^\\[>]+[>]");
        xml = r.Replace(inputXML, "");
      }

      return xml;
    }

  }

}
