/*
 * Holds row types built from text lines; ProcessInstancesItem reads alternating name|value pairs
 * into four string fields.
 */
using System;

namespace MonitoringControls.Data
{
   public static class TableDefs
   {
      public class ProcessInstancesItem
      {
         public string workflow;
         public string correlationid;
         public string processcorrelationid;
         public string parentcorrelationid;

         /// <summary>
         /// Even positions are field names compared case-insensitively and the next entry is the
         /// value. Unknown names are ignored, a later duplicate overwrites, and unmatched fields
         /// stay null. Example: "Workflow|W1|correlationId|C7" sets workflow W1 and correlationid
         /// C7.
         /// </summary>
         public ProcessInstancesItem(string dataline)
         {
            var srcdata = dataline.Split('|');
            for (int i = 0; i < srcdata.Length; i += 2)
            {
               // A trailing name without a value ends parsing.
               if (!(i + 1 < srcdata.Length))
                  return;
               if (srcdata[i].ToLower() == "workflow")
                  workflow = srcdata[i + 1];
               if (srcdata[i].ToLower() == "correlationid")
                  correlationid = srcdata[i + 1];
               if (srcdata[i].ToLower() == "processcorrelationid")
                  processcorrelationid = srcdata[i + 1];
               if (srcdata[i].ToLower() == "parentcorrelationid")
                  parentcorrelationid = srcdata[i + 1];
            }
         }
      }
   }
}
