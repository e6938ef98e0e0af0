/*
 * Builds a Swagger 2.0 JSON description of one GET operation for running a named workflow, with
 * the query or other parameters supplied by the caller. generateApi fills the opening template
 * with values derived from the workflow name, has each WorkflowParam write its own parameter
 * object into the same StringBuilder, and then appends the closing template with the responses and
 * shared schema definitions. The assembled text has its backslashes doubled and is parsed with
 * Newtonsoft JObject. It is then returned as compact single-line JSON, or as an empty string if
 * anything in the try block throws. The two template fields are only read here, and each call uses
 * its own builder.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text;

namespace LANRORO.Export.ExportSolution
{
    /// <summary>
    /// Nothing in the class keeps per-call state, so one instance can produce documents for
    /// different workflows one after another.
    /// </summary>
    public class SwaggerGenerator
    {
        /// <summary>
        /// Composite format string for StringBuilder.AppendFormat: every literal brace is doubled
        /// ({{ and }}) so that only {0} to {8} are replaced, and "" is a quote because the string
        /// is verbatim. It stops just inside the open "parameters" array, so parameter objects must
        /// follow it directly. In generateApi the placeholders are filled as follows: {0} is the
        /// base path, {1} and {2} are the workflow name for the tag name and the end of the tag
        /// description, {3} is the scheme, {4} is the path key, {5} is the operation tag, {6} and
        /// {7} are the summary and description, and {8} is the operationId.
        /// </summary>
        private string StarPart = @"{{
    ""swagger"": ""2.0"",
    ""basePath"": ""{0}"",
    ""tags"" : [ {{
    ""name"" : ""{1}"",
    ""description"" : ""Eagle {2}""
    }} ],  
    ""schemes"": [
        ""{3}""
    ],
    ""paths"": {{
        ""{4}"": {{
            ""get"": {{
               ""tags"": [
                    ""{5}""
                ],
                ""summary"": ""{6}"",
                ""description"": ""{7}"",
                ""operationId"": ""{8}"",
                ""produces"": [
                    ""application/json""
                ],
                ""parameters"": [";

        /// <summary>
        /// Appended with plain Append rather than AppendFormat, so its braces are single. Passing
        /// it through a format call would throw FormatException on the first unmatched brace. It
        /// closes the parameters array, the get operation, the path and "paths", and then supplies
        /// the definitions that the 200 response's $ref resolves against. Since it is not
        /// formatted, no part of it varies with the workflow.
        /// </summary>
        private string EndPart = @"],
                ""responses"": {
                    ""200"": {
                        ""description"": ""OK"",
                        ""schema"": {
                            ""$ref"": ""#/definitions/TaskStatusResponse""
                        }
                    },
                    ""401"": {
                        ""description"": ""Unauthorized""
                    }
                }, ""x-camelContextId"":""camel-1"",  ""x-routeId"":""route1""  
            }
        }
    },
    ""definitions"" : {
    ""Account"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""accountIdAndAccountName"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""type"" : ""object""
          }
        },
        ""accountBeneficiary"" : {
          ""$ref"" : ""#/definitions/PartyReference""
        },
        ""servicingParty"" : {
          ""$ref"" : ""#/definitions/PartyReference""
        },
        ""id"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        }
      }
    },
    ""TaskIdentifier"" : {
      ""type"" : ""object"",
      ""required"" : [ ""correlationId"" ],
      ""properties"" : {
        ""processingSequenceNumber"" : {
          ""type"" : ""integer""
        },
        ""correlationId"" : {
          ""$ref"" : ""#/definitions/CorrelationId""
        },
        ""businessTaskId"" : {
          ""$ref"" : ""#/definitions/CorrelationId""
        },
        ""sequenceNumber"" : {
          ""type"" : ""integer""
        },
        ""totalCount"" : {
          ""type"" : ""integer""
        },
        ""isLastInSequence"" : {
          ""type"" : ""boolean"",
          ""default"" : true
        },
        ""transactionIdentifier"" : {
          ""$ref"" : ""#/definitions/TransactionIdentifier""
        }
      }
    },
    ""EntityXrefIdentifier"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""xrefAccountId"" : {
          ""type"" : ""string""
        },
        ""xrefAccountIdType"" : {
          ""type"" : ""string""
        },
        ""xrefClassCode"" : {
          ""type"" : ""string""
        }
      }
    },
    ""PartyName"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""value"" : {
          ""type"" : ""string""
        },
        ""partyNameScheme"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        }
      }
    },
    ""IdentifiedDate"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""value"" : {
          ""type"" : ""string"",
          ""format"" : ""date-time""
        },
        ""id"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        }
      }
    },
    ""Reason"" : {
      ""type"" : ""object"",
      ""required"" : [ ""reasonCode"", ""reasonTypeEnum"" ],
      ""properties"" : {
        ""reasonTypeEnum"" : {
          ""type"" : ""string"",
          ""enum"" : [ ""ERROR"", ""WARNING"", ""INFO"" ]
        },
        ""reasonCode"" : {
          ""$ref"" : ""#/definitions/ReasonCode""
        },
        ""description"" : {
          ""type"" : ""string""
        },
        ""reasonTag"" : {
          ""type"" : ""string""
        },
        ""additionalData"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/AdditionalData""
          }
        },
        ""workflowState"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/WorkflowState""
          }
        }
      }
    },
    ""TaskStatusItem"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""taskIdentifier"" : {
          ""$ref"" : ""#/definitions/TaskIdentifier""
        },
        ""status"" : {
          ""type"" : ""string"",
          ""enum"" : [ ""SUCCESS"", ""EXECUTING"", ""ACCEPTED"", ""ACK"", ""NACK"", ""FAILED"", ""NO_DATA"", ""IN_PROGRESS"", ""REPORT_SUCCESS"", ""REPORT_FAILED"", ""REPORTING"" ]
        },
        ""severityCode"" : {
          ""$ref"" : ""#/definitions/SeverityCode""
        },
        ""reason"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/Reason""
          }
        },
        ""taskUnit"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/TaskUnit""
          }
        },
        ""extractFilename"" : {
          ""type"" : ""string""
        }
      }
    },
    ""PartyReference"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""href"" : {
          ""type"" : ""object""
        }
      }
    },
    ""Identifier"" : {
      ""type"" : ""object"",
      ""required"" : [ ""identifierName"", ""identifierValue"" ],
      ""properties"" : {
        ""identifierName"" : {
          ""type"" : ""string""
        },
        ""identifierValue"" : {
          ""type"" : ""string""
        }
      }
    },
    ""Party"" : {
      ""type"" : ""object"",
      ""required"" : [ ""partyId"" ],
      ""properties"" : {
        ""partyId"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/PartyId""
          }
        },
        ""partyName"" : {
          ""$ref"" : ""#/definitions/PartyName""
        },
        ""id"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        }
      }
    },
    ""EntityXrefIdentifiers"" : {
      ""type"" : ""object"",
      ""required"" : [ ""entityXref"" ],
      ""properties"" : {
        ""entityXref"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/EntityXrefIdentifier""
          }
        }
      }
    },
    ""EventEntities"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""summary"" : {
          ""$ref"" : ""#/definitions/Summary""
        },
        ""eventEntity"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/EventEntity""
          }
        }
      }
    },
    ""TransactionIdentifier"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""partyReference"" : {
          ""$ref"" : ""#/definitions/PartyReference""
        },
        ""transactionId"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/TransactionId""
          }
        },
        ""version"" : {
          ""type"" : ""integer""
        },
        ""effectiveDate"" : {
          ""$ref"" : ""#/definitions/IdentifiedDate""
        },
        ""id"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        }
      }
    },
    ""TaskStatusResponse"" : {
      ""type"" : ""object"",
      ""required"" : [ ""header"", ""statusItem"" ],
      ""properties"" : {
        ""welrilorVersion"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        },
        ""welrilorType"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          },
          ""enum"" : [
          ""TASK_STATUS_RESPONSE"", ""ENTITY_TRANSACTION_MESSAGE"", ""ACCOUNTING_TRANSACTION_MESSAGE"", ""REFERENCE_TRANSACTION_MESSAGE"", ""WAREHOUSE_TRANSACTION_MESSAGE"", ""ACKNOWLEDGEMENT"", 
          ""EXCEPTION"", ""CORRECTABLE_REQUEST_MESSAGE"", ""NON_CORRECTABLE_REQUEST_MESSAGE"", ""REQUEST_TASK_STATUS"", ""RUN_TASK_REQUEST"", ""TASK_ACKNOWLEDGEMENT"", 
          ""TASK_STATUS_REQUEST"", ""TASK_ALERT"" ]
        },
        ""welrilorRevision"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        },
        ""expectedBuild"" : {
          ""type"" : ""integer"",
          ""xml"" : {
            ""attribute"" : true
          }
        },
        ""actualBuild"" : {
          ""type"" : ""integer"",
          ""xml"" : {
            ""attribute"" : true
          }
        },
        ""header"" : {
          ""$ref"" : ""#/definitions/ResponseMessageHeader""
        },
        ""statusItem"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/TaskStatusItem""
          }
        },
        ""party"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/Party""
          }
        },
        ""account"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/Account""
          }
        }
      },
      ""x-className"" : {
        ""type"" : ""string"",
        ""format"" : ""com.elderen.welrilor.TaskStatusResponse""
      }
    },
    ""ResponseMessageHeader"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""messageId"" : {
          ""$ref"" : ""#/definitions/MessageId""
        },
        ""inReplyTo"" : {
          ""$ref"" : ""#/definitions/MessageId""
        },
        ""sentBy"" : {
          ""$ref"" : ""#/definitions/MessageAddress""
        },
        ""sendTo"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/MessageAddress""
          }
        },
        ""replyTo"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/MessageAddress""
          }
        },
        ""copyTo"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/MessageAddress""
          }
        },
        ""creationTimestamp"" : {
          ""type"" : ""string"",
          ""format"" : ""date-time""
        },
        ""expiryTimestamp"" : {
          ""type"" : ""string"",
          ""format"" : ""date-time""
        },
        ""messageParameters"" : {
          ""$ref"" : ""#/definitions/MessageParameters""
        },
        ""partyMessageInformation"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/PartyMessageInformation""
          }
        }
      }
    },
    ""Record"" : {
      ""type"" : ""object"",
      ""required"" : [ ""eagleDetailId"", ""reason"" ],
      ""properties"" : {
        ""transactionId"" : {
          ""type"" : ""string""
        },
        ""eagleDetailId"" : {
          ""type"" : ""integer""
        },
        ""identifier"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/Identifier""
          }
        },
        ""reason"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/Reason""
          }
        }
      }
    },
    ""CorrelationId"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""value"" : {
          ""type"" : ""string""
        },
        ""correlationIdScheme"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        }
      }
    },
    ""AdditionalData"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""mimeType"" : {
          ""type"" : ""string""
        },
        ""string"" : {
          ""type"" : ""string""
        },
        ""hexadecimalBinary"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""type"" : ""string"",
            ""format"" : ""byte""
          }
        },
        ""base64Binary"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""type"" : ""string"",
            ""format"" : ""byte""
          }
        }
      }
    },
    ""TaskUnit"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""status"" : {
          ""type"" : ""string"",
          ""enum"" : [ ""SUCCESS"", ""EXECUTING"", ""ACCEPTED"", ""ACK"", ""NACK"", ""FAILED"", ""NO_DATA"", ""IN_PROGRESS"", ""REPORT_SUCCESS"", ""REPORT_FAILED"", ""REPORTING"" ]
        },
        ""severityCode"" : {
          ""$ref"" : ""#/definitions/SeverityCode""
        },
        ""loadDetails"" : {
          ""$ref"" : ""#/definitions/LoadDetails""
        },
        ""eventDetails"" : {
          ""$ref"" : ""#/definitions/EventDetails""
        }
      }
    },
    ""EventEntity"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""entityId"" : {
          ""type"" : ""string""
        },
        ""entityName"" : {
          ""type"" : ""string""
        },
        ""entityType"" : {
          ""type"" : ""string""
        },
        ""xrefAccountId"" : {
          ""type"" : ""string""
        },
        ""xrefAccountIdType"" : {
          ""type"" : ""string""
        },
        ""xrefClassCode"" : {
          ""type"" : ""string""
        },
        ""entityXrefs"" : {
          ""$ref"" : ""#/definitions/EntityXrefIdentifiers""
        },
        ""entityResolutionOption"" : {
          ""type"" : ""string""
        },
        ""entityBattingOrder"" : {
          ""type"" : ""string""
        },
        ""longEntityName"" : {
          ""type"" : ""string""
        },
        ""legalEntityName"" : {
          ""type"" : ""string""
        },
        ""totalNumberShareClasses"" : {
          ""type"" : ""integer""
        },
        ""partitionNumber"" : {
          ""type"" : ""integer""
        },
        ""physicalPartitions"" : {
          ""$ref"" : ""#/definitions/PhysicalPartitionsModel""
        }
      }
    },
    ""MessageParameters"" : {
      ""type"" : ""object"",
      ""required"" : [ ""messageParameter"" ],
      ""properties"" : {
        ""messageParameter"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/MessageParameter""
          }
        }
      }
    },
    ""ReasonCode"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""value"" : {
          ""type"" : ""string""
        },
        ""reasonCodeScheme"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        }
      }
    },
    ""LoadDetails"" : {
      ""type"" : ""object"",
      ""required"" : [ ""details"", ""uri"" ],
      ""properties"" : {
        ""uri"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""name"" : ""URI""
          }
        },
        ""details"" : {
          ""$ref"" : ""#/definitions/Details""
        }
      }
    },
    ""MessageParameter"" : {
      ""type"" : ""object"",
      ""required"" : [ ""dataType"", ""name"", ""value"" ],
      ""properties"" : {
        ""name"" : {
          ""type"" : ""string""
        },
        ""dataType"" : {
          ""type"" : ""string"",
          ""enum"" : [ ""S"", ""I"", ""F"", ""D"", ""T"", ""B"", ""A"", ""R"" ]
        },
        ""value"" : {
          ""type"" : ""string""
        }
      }
    },
    ""EventDetails"" : {
      ""type"" : ""object"",
      ""required"" : [ ""eagleInstanceId"", ""eventName"" ],
      ""properties"" : {
        ""eventName"" : {
          ""type"" : ""string""
        },
        ""eagleInstanceId"" : {
          ""type"" : ""integer""
        },
        ""reason"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/Reason""
          }
        },
        ""eventEntities"" : {
          ""$ref"" : ""#/definitions/EventEntities""
        }
      }
    },
    ""TransactionId"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""value"" : {
          ""type"" : ""string""
        },
        ""transactionIdScheme"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        },
        ""id"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        }
      }
    },
    ""PartyMessageInformation"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""partyReference"" : {
          ""$ref"" : ""#/definitions/PartyReference""
        }
      }
    },
    ""Details"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""file"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/File""
          }
        }
      }
    },
    ""PartyId"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""value"" : {
          ""type"" : ""string""
        },
        ""partyIdScheme"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        }
      }
    },
    ""PhysicalPartitionsModel"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""ppTrades"" : {
          ""type"" : ""string""
        },
        ""ppHolding"" : {
          ""type"" : ""string""
        },
        ""ppCash"" : {
          ""type"" : ""string""
        },
        ""ppPerform"" : {
          ""type"" : ""string""
        },
        ""ppLedger"" : {
          ""type"" : ""string""
        },
        ""ppEstar"" : {
          ""type"" : ""string""
        }
      }
    },
    ""WorkflowState"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""processCorrelationId"" : {
          ""$ref"" : ""#/definitions/CorrelationId""
        },
        ""originatingCorrelationId"" : {
          ""$ref"" : ""#/definitions/CorrelationId""
        },
        ""totalParts"" : {
          ""type"" : ""number""
        },
        ""nextStream"" : {
          ""type"" : ""string""
        },
        ""taskId"" : {
          ""type"" : ""string""
        },
        ""waitEventId"" : {
          ""type"" : ""string""
        }
      }
    },
    ""SeverityCode"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""value"" : {
          ""type"" : ""string""
        },
        ""severityCodeScheme"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        }
      }
    },
    ""MessageAddress"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""value"" : {
          ""type"" : ""string""
        },
        ""partyIdScheme"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        }
      }
    },
    ""Summary"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""eagleStatId"" : {
          ""type"" : ""integer""
        },
        ""failedRecords"" : {
          ""type"" : ""integer""
        },
        ""totalRecords"" : {
          ""type"" : ""integer""
        }
      }
    },
    ""File"" : {
      ""type"" : ""object"",
      ""required"" : [ ""fileName"", ""summary"", ""type"" ],
      ""properties"" : {
        ""fileName"" : {
          ""type"" : ""string""
        },
        ""type"" : {
          ""type"" : ""string""
        },
        ""summary"" : {
          ""$ref"" : ""#/definitions/Summary""
        },
        ""record"" : {
          ""type"" : ""array"",
          ""items"" : {
            ""$ref"" : ""#/definitions/Record""
          }
        }
      }
    },
    ""MessageId"" : {
      ""type"" : ""object"",
      ""properties"" : {
        ""value"" : {
          ""type"" : ""string""
        },
        ""messageIdScheme"" : {
          ""type"" : ""string"",
          ""xml"" : {
            ""attribute"" : true
          }
        }
      }
    }
    }
    }";

        /// <summary>
        /// Returns the complete document as compact JSON, or "" when the assembled text fails to
        /// parse. Callers should treat an empty result as failure. A null parameters list throws
        /// NullReferenceException from the foreach, because the loop runs before the try block.
        /// Example: workflowName "daily" gives basePath "/eagle/v2/workflows/daily", tag name
        /// "daily", operationId "daily" and the single path "/run".
        /// </summary>
        public string generateApi(string workflowName, System.Collections.Generic.List<WorkflowParam> parameters)
        {
            // One builder holds the whole document: the opening template, then the parameter
            // objects, then the closing template, in that order.
            var sb = new StringBuilder();

            // The argument order must match the numbered placeholders in StarPart. The literal
            // "/run" is used both as the path key {4} and as the operation's tag {5}, and the
            // scheme is fixed to "http".
            sb.AppendFormat(StarPart, "/eagle/v2/workflows/" + workflowName, workflowName, workflowName, "http", "/run", "/run", "Execute workflow", "Execute workflow" , workflowName);
            // The line breaks and tabs written into the builder are only for readability of the
            // intermediate text, because JObject.Parse drops them and the result is reserialised
            // without formatting.
            sb.AppendLine("");
            // i counts the parameters already written, so a separator goes between items and never
            // before the first one. An empty list leaves an empty "parameters" array, which still
            // parses.
            int i = 0;
            foreach (var param in parameters)
            {
                // Writing the comma before every item except the first avoids a trailing comma
                // after the last object, which JSON.NET's parser would otherwise have to accept
                // inside the array.
                if(i != 0)
                {
                    sb.AppendFormat(",{0}", Environment.NewLine);
                }
                // The parameter writes straight into the shared builder instead of returning a
                // string. Its text lands exactly where the array is open.
                param.Append(sb);
                ++i;
            }
            // Only a line break before the closing template. EndPart itself begins with the "]"
            // that ends the parameters array.
            sb.AppendLine("");
            // Nothing may be appended after this, because EndPart closes the outermost object of
            // the document.
            sb.Append(EndPart);
            // Only escaping, parsing and reserialisation are guarded. Exceptions from building the
            // text above propagate to the caller.
            try
            {
                // Doubling backslashes makes any backslash in the workflow name or parameter
                // values reach the parser as an escaped literal instead of starting a JSON escape
                // sequence. Example: a default value of C:\temp becomes C:\\temp in the JSON text
                // and parses back to C:\temp.
                var result = EscapeInvalidChars(sb.ToString());                
                // Parsing proves that the concatenated text is well-formed JSON and gives a
                // normalised object to serialise.
                JObject o = JObject.Parse(result);
                // Formatting.None drops all indentation, so the returned string is a single line
                // regardless of the tabs and newlines written earlier.
                return o.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception)
            {
                // Any exception from escaping, parsing or serialising becomes an empty string, so
                // the cause is not passed to the caller.
                return "";
            }
        }

        /// <summary>
        /// Applies to the whole assembled document, templates included, not just the values
        /// supplied by callers.
        /// </summary>
        private string EscapeInvalidChars(string str)
        {
            // Only backslashes are replaced, and every one is doubled, so the text grows by one
            // character per backslash.
            return str.Replace("\\", "\\\\");
        }

        /// <summary>
        /// Describes one Swagger parameter. The fields are public and all optional except name, and
        /// Append supplies the defaults for empty ones when the object is written.
        /// </summary>
        public class WorkflowParam
        {
            /// <summary>
            /// Written as given into the "name" property. A null name is formatted as an empty
            /// string by AppendFormat.
            /// </summary>
            public string name;
            /// <summary>
            /// Becomes the "in" value. Null or empty means "query".
            /// </summary>
            public string location;
            /// <summary>
            /// When set, it is emitted as "default" and also serves as the fallback description.
            /// </summary>
            public string defaultValue;
            /// <summary>
            /// Becomes the "type" value, "string" when empty. Only the exact, case-sensitive value
            /// "array" adds an "items" schema.
            /// </summary>
            public string type;
            /// <summary>
            /// Used only when type is "array", as the items' type, and defaults to "string".
            /// </summary>
            public string itemtype;
            /// <summary>
            /// Written only for array parameters, and only when non-empty. For other types it is
            /// ignored.
            /// </summary>
            public string collectionFormat;
            /// <summary>
            /// Emitted as a bare JSON boolean and defaults to false.
            /// </summary>
            public bool required;
            /// <summary>
            /// Takes precedence over the default-value text. When both this and defaultValue are
            /// empty, no "description" is written.
            /// </summary>
            public string description;

            /// <summary>
            /// Renders this parameter's fragment on its own, through the same Append used by
            /// generateApi. The fragment is not escaped or validated.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                Append(sb);
                return sb.ToString();
            }

            /// <summary>
            /// Writes one parameter object without a leading or trailing comma, so the caller owns
            /// the separators. Example: name "date", defaultValue "today", everything else empty,
            /// gives in "query", name "date", description "Default value is today", required false,
            /// type "string" and default "today".
            /// </summary>
            internal void Append(StringBuilder sb)
            {
                // These locals shadow the fields of the same names, so the lines below see the
                // defaulted values, while name, required, collectionFormat and defaultValue are
                // read from the fields directly.
                string location = string.IsNullOrEmpty(this.location) ? "query" : this.location;
                // The type default also decides the branch below: an empty type becomes "string"
                // and never gets an "items" schema.
                string type = string.IsNullOrEmpty(this.type) ? "string" : this.type;
                // Computed even for non-array types, but only written inside the array branch.
                string itemtype = string.IsNullOrEmpty(this.itemtype) ? "string" : this.itemtype;
                // Nested conditional: the own description wins, otherwise "Default value is " plus
                // defaultValue, otherwise empty. Example: description empty and defaultValue "5"
                // gives "Default value is 5".
                string description = string.IsNullOrEmpty(this.description) ? string.IsNullOrEmpty(this.defaultValue) ? "" : "Default value is " + this.defaultValue : this.description;

                // The tripled {{{ writes one literal "{" followed by the {0} newline, which opens
                // the parameter object before its first property.
                sb.AppendFormat("\t\t\t{{{0}\t\t\t\"in\": \"{1}\"", Environment.NewLine, location);
                // Every later property starts with its own comma, because "in" is always written
                // first.
                sb.AppendFormat(",{0}\t\t\t\"name\": \"{1}\"", Environment.NewLine, name);
                // The description is skipped entirely when empty, rather than written as an empty
                // string.
                if (!string.IsNullOrEmpty(description))
                {
                    sb.AppendFormat(",{0}\t\t\t\"description\": \"{1}\"", Environment.NewLine, description);
                }
                // Written as the JSON literals true or false, because bool.ToString would produce
                // "True" or "False", which are not valid JSON.
                sb.AppendFormat(",{0}\t\t\t\"required\": {1}", Environment.NewLine, required ? "true" : "false");
                // Type is always present, so the object has at least in, name, required and type.
                sb.AppendFormat(",{0}\t\t\t\"type\": \"{1}\"", Environment.NewLine, type);
                // The exact string comparison means "Array" or "ARRAY" are written as the type but
                // get no items schema.
                if (type == "array")
                {
                    // A nested object: {{ and }} are literal braces and {0} is the newline, so the
                    // output is "items": { "type" : itemtype } on separate lines.
                    sb.AppendFormat(",{0}\t\t\t\"items\": {{{0}\t\t\t\t\"type\" : \"{1}\"{0}\t\t\t}}", Environment.NewLine, itemtype);
                    // collectionFormat is nested inside the array check, so for non-array types it
                    // is never written even when set.
                    if (!string.IsNullOrEmpty(collectionFormat))
                    {
                        sb.AppendFormat(",{0}\t\t\t\"collectionFormat\": \"{1}\"", Environment.NewLine, collectionFormat);
                    }
                }
                // The default is always written as a quoted JSON string, whatever the declared
                // type.
                if (!string.IsNullOrEmpty(defaultValue))
                {
                    // Uses the field, not a local, since defaultValue has no fallback.
                    sb.AppendFormat(",{0}\t\t\t\"default\": \"{1}\"", Environment.NewLine, defaultValue);
                }
                // The closing brace has no comma after it. generateApi adds the comma before the
                // next parameter.
                sb.AppendFormat("{0}\t\t\t}}", Environment.NewLine);
            }
        }
    }
}
