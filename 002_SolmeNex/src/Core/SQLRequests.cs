/*
 * Builds XML database requests for a fixed set of sub-message types and sends them through
 * WSWelriLor.WSSendDBRequest. SendDBRequest and SendDBRequestBackground both call
 * GenerateEventRequest, which writes a REQUEST block of tagged parameter values. When binds are
 * off, GenerateEventRequest first embeds an EVENT template holding the SQL for that sub-type. Each
 * private bind-event builder pairs a fixed Oracle statement or PL/SQL block with a SQL Server
 * query, either fixed or supplied by the caller, and hands both to GetBindEventTemplate, which
 * writes the EVENT element. CreateBindFile runs the same builders over every SubMsgTypeEnum value
 * with placeholder parameters and writes all the templates to one file. The class keeps no state
 * of its own and reads only one shared setting, ZenraRel.UseSQLBindsOnRegion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using SolmeNex.DataExchange;


namespace SolmeNex.Core
{
  /// <summary>
  /// Every member is static, so the class is used without an instance and holds nothing between
  /// calls.
  /// </summary>
  public class SQLRequests
  {
    /// <summary>
    /// Sends the request and returns the answer's message text, making up to retriesCount attempts.
    /// An attempt succeeds only when the call returns and Result.isNegative is false. A negative
    /// answer is turned into an exception and counts as a failed attempt, so it is retried just
    /// like a transport error. Example: with retriesCount = 3, two failures followed by a success
    /// return the third answer's message, and three failures rethrow the exception from the third
    /// attempt. With retriesCount of 0 or less the loop never runs and null is returned.
    /// </summary>
    public static string SendDBRequest(SubMsgTypeEnum SUBMSGTYPE,
                                string mssqlQuery,
                                MsgTypeEnum MSGTYPE = MsgTypeEnum.REGRESSION_TOOL,
                                IEnumerable<SQLBindInputParameter> inputParams = null,
                                BindResultFormat resultFormat = BindResultFormat.EAGLEDBML,
                                int retriesCount = 1,
                                bool? useBinds = null)
    {
      // The request is built once, before the loop, so every attempt sends exactly the same text.
      // An exception thrown inside GenerateEventRequest propagates directly and is not retried.
      string requestText = GenerateEventRequest(SUBMSGTYPE, mssqlQuery, MSGTYPE, inputParams, resultFormat, useBinds);


      // Despite its name, each failed attempt overwrites this variable, so after the loop it holds
      // the exception from the last attempt.
      Exception firstException = null;
      // There is no delay between attempts; the next one starts as soon as the previous one fails.
      for (int i = 0; i < retriesCount; i++)
      {

        try
        {
          // отправка команды
          var answer = WSWelriLor.WSSendDBRequest(requestText, "");
          // A negative answer carries its error text in message. Throwing here sends it into the
          // catch below, so it is retried like any other failure, and if it happens on the last
          // attempt it is rethrown with that text as the exception message.
          if (answer.Result.isNegative)
            throw new Exception(answer.Result.message);

          // The first good answer ends the loop at once, so later attempts never run.
          return answer.Result.message;
        }

        catch (Exception exc)
        {
          firstException = exc;
        }
      }
      // This point is reached only when every attempt failed or when retriesCount was not
      // positive; the two cases are told apart by whether an exception was recorded.
      if (firstException != null)
        throw firstException;

      // This return is reachable only when retriesCount <= 0, because any run of the loop either
      // returns or records an exception.
      return null;
    }

    /// <summary>
    /// Single-attempt variant that reports failures through _exceptionText and an empty return
    /// value instead of throwing from the send. On success _exceptionText stays empty and the
    /// answer message is returned. A successful answer may itself carry an empty message, so
    /// callers should test _exceptionText, not the return value, to detect failure.
    /// </summary>
    public static string SendDBRequestBackground(SubMsgTypeEnum SUBMSGTYPE,
      string mssqlQuery,
      out string _exceptionText,
      MsgTypeEnum MSGTYPE = MsgTypeEnum.REGRESSION_TOOL,
      IEnumerable<SQLBindInputParameter> bindInputParameters = null,
      BindResultFormat resultFormat = BindResultFormat.EAGLEDBML,
      bool? useBinds = null)
    {
      // Built outside the try block, so an exception while composing the request propagates to the
      // caller and is not captured in _exceptionText.
      string requestText = GenerateEventRequest(SUBMSGTYPE, mssqlQuery, MSGTYPE, bindInputParameters, resultFormat, useBinds);

      // Assigned before the try so that the out parameter has a value on every return path,
      // including success.
      _exceptionText = "";
      try
      {
        var answer = WSWelriLor.WSSendDBRequest(requestText, "");
        if (answer.Result.isNegative)
        {
          // A negative answer is reported the same way as an exception: its message goes to the
          // out parameter and the method returns an empty string.
          _exceptionText = answer.Result.message;
          return string.Empty;
        }

        return answer.Result.message;
      }
      catch (Exception exc)
      {
        // Only the exception's Message is kept; its type, inner exceptions and stack trace are
        // discarded.
        _exceptionText = exc.Message;
        return string.Empty;
      }

    }



    /// <summary>
    /// Создание шаблона для ивента с bind vars и binding параметрами
    /// </summary>
    /// <param name="OCISQL">SQL запрос для Oracle</param>
    /// <param name="OLEDBSQL">SQL запрос для SQL Server</param>
    /// <param name="SUBMSGTYPE">Тип ивента</param>
    /// <param name="inputPars">Входные параметры</param>
    /// <param name="resultPars">Выходные параметры</param>
    /// <param name="MSGTYPE">Тип MSG</param>
    static string GetBindEventTemplate(string OCISQL,
                                       string OLEDBSQL,
                                       SubMsgTypeEnum SUBMSGTYPE,
                                       MsgTypeEnum MSGTYPE = MsgTypeEnum.REGRESSION_TOOL,
                                       IEnumerable<SQLBindInputParameter> inputPars = null,
                                       IEnumerable<SQLBindInputParameter> resultPars = null)
    {

      var bindSQLEvent = new StringBuilder();

      // The EVENT is written as one continuous line with no whitespace between elements, which is
      // how CreateBindFile ends up with one event per line.
      bindSQLEvent.Append("<EVENT>");
      // Enum arguments are formatted by member name, so the element text is, for example,
      // REGRESSION_TOOL, not a number.
      bindSQLEvent.AppendFormat("<MSG_TYPE>{0}</MSG_TYPE>", MSGTYPE);
      bindSQLEvent.AppendFormat("<SUB_MSG_TYPE>{0}</SUB_MSG_TYPE>", SUBMSGTYPE);

      // SQL goes through SecurityElement.Escape, so characters such as <, > and & in comparisons
      // and string literals survive inside the XML. For example, "a < b" is stored as "a &lt; b".
      if (!string.IsNullOrEmpty(OCISQL))
        bindSQLEvent.AppendFormat("<IMPL DRIVER=\"OCI\" SQLTYPE=\"SQL\">{0}</IMPL>", SecurityElement.Escape(OCISQL));

      // A null or empty query omits its IMPL element entirely, so an event can carry one driver
      // only. One builder below passes an empty SQL Server query and gets only the OCI element;
      // with both queries empty, the event has no IMPL at all.
      if (!string.IsNullOrEmpty(OLEDBSQL))
        bindSQLEvent.AppendFormat("<IMPL DRIVER=\"OLEDB\" SQLTYPE=\"SQL\">{0}</IMPL>", SecurityElement.Escape(OLEDBSQL));

      // Only each parameter's Name and Type are written here; the values go into the REQUEST block
      // that GenerateEventRequest builds. A null list writes a self-closing INPUT_PAR, while an
      // empty list writes an open and close pair with nothing inside.
      if (inputPars != null)
      {
        bindSQLEvent.Append("<INPUT_PAR>");

        foreach (var par in inputPars)
        {
          // The PAR elements follow the enumeration order of inputPars. In the shown callers this
          // order matches the :1, :2, ... placeholder numbers in the Oracle SQL.
          bindSQLEvent.AppendFormat("<PAR><TAG>{0}</TAG><TYPE>{1}</TYPE></PAR>", par.Name, par.Type);
        }
        bindSQLEvent.Append("</INPUT_PAR>");
      }
      else
        bindSQLEvent.Append("<INPUT_PAR/>");

      // Same layout as the input list; a null resultPars writes a self-closing RESULT_PAR.
      if (resultPars != null)
      {
        bindSQLEvent.Append("<RESULT_PAR>");

        foreach (var par in resultPars)
        {
          bindSQLEvent.AppendFormat("<PAR><TAG>{0}</TAG><TYPE>{1}</TYPE></PAR>", par.Name, par.Type);
        }
        bindSQLEvent.Append("</RESULT_PAR>");
      }
      else
        bindSQLEvent.Append("<RESULT_PAR/>");

      bindSQLEvent.Append("</EVENT>");



      return bindSQLEvent.ToString();
    }

    /// <summary>
    /// Writes every known bind template into one file at savePath, replacing any existing file.
    /// Each case calls the same builder that GenerateEventRequest uses, but passes placeholder
    /// parameters with empty values and an empty SQL Server query. As a result, parameterised
    /// events get only an OCI IMPL plus their parameter names and types, while parameterless events
    /// carry the fixed SQL for both drivers.
    /// </summary>
    public static void CreateBindFile(string savePath)
    {
      StringBuilder sb = new StringBuilder();
      // The output is the EVENTBINDS opening line, then each event as a blank line followed by its
      // one-line EVENT, then the closing tag. There is no XML declaration line.
      sb.AppendLine("<EVENTBINDS>");

      //перебор всех пресет запросов
      foreach (SubMsgTypeEnum s in Enum.GetValues(typeof(SubMsgTypeEnum)))
      {
        // An enum value with no case here writes nothing.
        string content = string.Empty;

        // Each placeholder array lists parameters in the order of the :n placeholders in that
        // event's Oracle SQL; for CREATE_SCHEDULE_USING_AC, stream_spd_instance is :1 and
        // allowConcurrentRuns is :17. Adding or reordering a placeholder in a builder needs the
        // matching change in its array here.
        switch (s)
        {
          case SubMsgTypeEnum.GET_AVAILABLE_STREAMS:
            content = GetListAvailableStreamsBindEvent();
            break;

          case SubMsgTypeEnum.GET_AVAILABLE_STAR_EVENTS:
            content = GetListAvailableSTAREventsBindEvent();
            break;

          case SubMsgTypeEnum.GET_MODULE_VERSION:
            // The only parameter is the one compared with upper(PRODUCT_TYPE) as :1 in the
            // module-version query.
            content = GetGetModuleVersionBindEvent(new[] { new SQLBindInputParameter("componentName", "S", String.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.LIST_PACE_JOBS:
            content = GetListPACEJobsBindEvent();

            break;

          case SubMsgTypeEnum.GET_LAST_ADDED_WORKFLOW_DETAILS_RECORD:
            content = GetLastAddedWorkflowDetailsRecordBindEvent(new[] { new SQLBindInputParameter("jobInstance", "I", String.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.CHECK_WORKFLOW_DETAILS_RECORD_EXISTANCE:
            content = CheckWorkflowDetailsRecordExistanceBindEvent(new[] { new SQLBindInputParameter("instance", "I", String.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.DELETE_WORKFLOW_DETAILS_RECORD:
            content = DeletingWorkflowDetailsRecordBindEvent(new[] { new SQLBindInputParameter("recordInstance", "I", String.Empty) }, string.Empty);

            break;
          case SubMsgTypeEnum.INSERT_PACE_EVENT_TO_PACE_JOB:
            // Four parameters. The first is :1, which the PL/SQL block uses three times; the other
            // three fill :2 to :4 in the inserted row.
            content = InsertingPaceEventToPaceJobBindEvent(new[] { new SQLBindInputParameter("jobInstance", "I", String.Empty),
                                                                  new SQLBindInputParameter("setreamId", "I", String.Empty),
                                                                  new SQLBindInputParameter("userName", "S", String.Empty),
                                                                  new SQLBindInputParameter("runParameters", "S", String.Empty), }, string.Empty);

            break;

          case SubMsgTypeEnum.GET_ALL_EXISTING_INSTANCES:
            content = GetAllExistingInstancesBindEvent(new[] { new SQLBindInputParameter("instances", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.GET_SCHEDULE_VERSION:
            content = GetScheduleVersionBindEvent();
            break;

          case SubMsgTypeEnum.GET_STREAM_ID:
            content = GetStreamIdBindEvent(new[] { new SQLBindInputParameter("streamName", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.CHECK_DATA_LOAD:
            content = CheckDataLoadBindEvent(new[] { new SQLBindInputParameter("entityIDs", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.XREF_TYPE_OR_ID_CHANGED_WITHOUT_SECURITY_TYPE:
            content = XrefTypeOrIdChangedWithoutSecurityTypeBindEvent(new[] { new SQLBindInputParameter("xrefSecurityId", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.XREF_TYPE_OR_ID_CHANGED_WITH_SECURITY_TYPE:
            content = XrefTypeOrIdChangedWithSecurityTypeBindEvent(new[]
                                                                     { new SQLBindInputParameter("xrefSecurityId", "S", string.Empty),
                                                                      new SQLBindInputParameter("xrefSecurityType", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.ENTITY_SELECTION_VALUE_OR_TYPE_CHANGED_WITH_ENTITY_COMPOSITION_FILTER:
            content = EntitySelectionValueOrTypeChangedEntityCompositionFilterBindEvent(new[] { new SQLBindInputParameter("entitySelectioValue", "S", string.Empty) }, string.Empty);
            break;
          case SubMsgTypeEnum.ENTITY_SELECTION_VALUE_OR_TYPE_CHANGED_WITH_ENTITY_LIST_FILTER:
            content = EntitySelectionValueOrTypeChangedEntityListFilterBindEvent(new[] { new SQLBindInputParameter("entitySelectioValue", "S", string.Empty) }, string.Empty);
            break;
          case SubMsgTypeEnum.ENTITY_SELECTION_VALUE_OR_TYPE_CHANGED_WITHOUT_FILTER:
            content = EntitySelectionValueOrTypeChangedNoFilterBindEvent(new[] { new SQLBindInputParameter("entitySelectioValue", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.GET_SCHEDULES_USING_AC:
            content = GetSchedulesUsingACBindEvent(new[] { new SQLBindInputParameter("schedulesNames", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.GET_SCHEDULES_USING_AC_FOR_2017:
            content = GetSchedulesUsingACFor2017BindEvent(new[] { new SQLBindInputParameter("schedulesNames", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.GET_SCHEDULES_NOT_USING_AC:
            content = GetSchedulesNotUsingACBindEvent(new[] { new SQLBindInputParameter("schedulesNames", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.GET_SPD_INSTANCE:
            content = GetSPDInstanceBindEvent(new[] { new SQLBindInputParameter("streamName", "S", string.Empty) }, string.Empty);
            break;
          case SubMsgTypeEnum.CHANGE_TYPE_ONDATA_TO_ONSCHEDULE:
            content = ChangeTypeOnDataToOnScheduleBindEvent(new[] { new SQLBindInputParameter("streamName", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.DELETE_SCHEDULE_USING_AC:
            content = DeleteScheduleUsingACBindEvent(new[] { new SQLBindInputParameter("instance", "I", string.Empty),
                                                                      new SQLBindInputParameter("name", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.DELETE_SCHEDULE_NOT_USING_AC:
            content = DeleteScheduleNotUsingACBindEvent(new[] { new SQLBindInputParameter("instance", "I", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.GET_SCHEDULES_INSTANCE_NOT_USING_AC:
            content = GetSchedulesInstanceNotUsingACBindEvent(new[] { new SQLBindInputParameter("scheduleName", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.GET_SCHEDULES_INSTANCE_USING_AC:
            content = GetSchedulesInstanceUsingACBindEvent(new[] { new SQLBindInputParameter("scheduleName", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.CREATE_SCHEDULE_USING_AC:
            // Seventeen parameters for :1 to :17. The seven day flags and allowConcurrentRuns are
            // declared with type code I.
            content = InseringPACEEventAndScheduleProcessUsingACBindEvent(new[] { new SQLBindInputParameter("stream_spd_instance", "I", string.Empty),
                                                                      new SQLBindInputParameter("processName", "S", string.Empty),
                                                                      new SQLBindInputParameter("stream_id", "S", string.Empty),
                                                                      new SQLBindInputParameter("stream_spd_instanceKey", "S", string.Empty),
                                                                      new SQLBindInputParameter("time_freq_in_seconds", "I", string.Empty),
                                                                      new SQLBindInputParameter("enableParam", "I", string.Empty),
                                                                      new SQLBindInputParameter("startTime", "S", string.Empty),
                                                                      new SQLBindInputParameter("stopTime", "S", string.Empty),
                                                                      new SQLBindInputParameter("user", "S", string.Empty),
                                                                      new SQLBindInputParameter("isOnMonday", "I", string.Empty),
                                                                      new SQLBindInputParameter("isOnTuesday", "I", string.Empty),
                                                                      new SQLBindInputParameter("isOnWednesday", "I", string.Empty),
                                                                      new SQLBindInputParameter("isOnThursday", "I", string.Empty),
                                                                      new SQLBindInputParameter("isOnFriday", "I", string.Empty),
                                                                      new SQLBindInputParameter("isOnSaturday", "I", string.Empty),
                                                                      new SQLBindInputParameter("isOnSunday", "I", string.Empty),
                                                                      new SQLBindInputParameter("allowConcurrentRuns", "I", string.Empty)}, string.Empty);
            break;

          case SubMsgTypeEnum.CREATE_SCHEDULE_NOT_USING_AC:
            // Eleven parameters for :1 to :11 of the insert block. This list starts with
            // processName, whereas the AC variant starts with stream_spd_instance.
            content = InseringPACEEventAndScheduleProcessNotUsingACBindEvent(new[] { new SQLBindInputParameter("processName", "S", string.Empty),
                                                                        new SQLBindInputParameter("stream_spd_instance", "I", string.Empty),
                                                                        new SQLBindInputParameter("stream_id", "S", string.Empty),
                                                                        new SQLBindInputParameter("stream_spd_instanceKey", "S", string.Empty),
                                                                        new SQLBindInputParameter("time_freq_in_seconds", "I", string.Empty),
                                                                        new SQLBindInputParameter("stopTime", "S", string.Empty),
                                                                        new SQLBindInputParameter("startTime", "S", string.Empty),
                                                                        new SQLBindInputParameter("runContinuously", "S", string.Empty),
                                                                        new SQLBindInputParameter("enableParam", "s", string.Empty),
                                                                        new SQLBindInputParameter("user", "S", string.Empty),
                                                                        new SQLBindInputParameter("daysParams", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.UPDATE_SCHEDULE_NOT_USING_AC:
            // Eleven parameters for :1 to :11 of the update block, with stream_name first and
            // scheduleInstance third.
            content = UpdateScheduleNotUsingACBindEvent(new[] { new SQLBindInputParameter("stream_name", "S", string.Empty),
                                                                        new SQLBindInputParameter("scheduleName", "S", string.Empty),
                                                                        new SQLBindInputParameter("scheduleInstance", "I", string.Empty),
                                                                        new SQLBindInputParameter("stream_id", "S", string.Empty),
                                                                         new SQLBindInputParameter("startTime", "S", string.Empty),
                                                                         new SQLBindInputParameter("stopTime", "S", String.Empty),
                                                                         new SQLBindInputParameter("enableParam", "S", string.Empty),
                                                                         new SQLBindInputParameter("time_freq_in_seconds", "I", string.Empty),
                                                                         new SQLBindInputParameter("runContinuously", "S", string.Empty),
                                                                         new SQLBindInputParameter("user", "S", string.Empty),
                                                                         new SQLBindInputParameter("daysParams", "S", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.UPDATE_SCHEDULE_USING_AC:
            // Sixteen parameters: user is :1, scheduleInstance is :3, the day flags are :9 to :15
            // and allowConcurrentRuns is :16.
            content = UpdateScheduleUsingACBindEvent(new[] { new SQLBindInputParameter("user", "S", string.Empty),
                                                                        new SQLBindInputParameter("scheduleName", "S", string.Empty),
                                                                        new SQLBindInputParameter("scheduleInstance", "I", string.Empty),
                                                                        new SQLBindInputParameter("stream_id", "S", string.Empty),
                                                                        new SQLBindInputParameter("startTime", "S", string.Empty),
                                                                        new SQLBindInputParameter("stopTime", "S", String.Empty),
                                                                        new SQLBindInputParameter("enableParam", "I", string.Empty),
                                                                        new SQLBindInputParameter("time_freq_in_seconds", "I", string.Empty),
                                                                        new SQLBindInputParameter("isOnMonday", "I", string.Empty),
                                                                        new SQLBindInputParameter("isOnTuesday", "I", string.Empty),
                                                                        new SQLBindInputParameter("isOnWednesday", "I", string.Empty),
                                                                        new SQLBindInputParameter("isOnThursday", "I", string.Empty),
                                                                        new SQLBindInputParameter("isOnFriday", "I", string.Empty),
                                                                        new SQLBindInputParameter("isOnSaturday", "I", string.Empty),
                                                                        new SQLBindInputParameter("isOnSunday", "I", string.Empty),
                                                                        new SQLBindInputParameter("allowConcurrentRuns", "I", string.Empty) }, string.Empty);
            break;

          case SubMsgTypeEnum.GET_STREAM_NAMES:
            content = GetStreamNamesBindEvent();
            break;

          case SubMsgTypeEnum.GET_CM_STREAM_NAMES:
            content = GetCMStreamNamesBindEvent();
            break;

          case SubMsgTypeEnum.EAGLE_AUTH_GET_MCBOX_VERSION:
            content = EagleAuthGetMCBoxVersionBindEvent();
            break;

          case SubMsgTypeEnum.EAGLE_AUTH_GET_READ_ONLY:
            content = EagleAuthGetReadOnlyBindEvent();
            break;

          case SubMsgTypeEnum.EAGLE_AUTH_GET_TIME_ZONE:
            content = EagleAuthGetTimeZoneBindEvent();
            break;

          case SubMsgTypeEnum.EAGLE_AUTH_GET_DB_VERSION:
            content = EagleAuthGetDBVersionBindEvent();
            break;

          case SubMsgTypeEnum.EAGLE_AUTH_INIT_WELRILOR_INFO:
            content = EagleAuthInitWelriLorInfoBindEvent();
            break;

          case SubMsgTypeEnum.EAGLE_AUTH_GET_RAW_SERVICE_FLAG:
            content = EagleAuthGetRawServiceFlagBindEvent();
            break;

          case SubMsgTypeEnum.EAGLE_AUTH_CHECK_PROCESS_LOG_PACKAGE:
            content = EagleAuthCheckProcessLockPkgBindEvent();
            break;

        }

        if (content == string.Empty) continue;
        // Each kept event is preceded by an empty line, which separates the entries while every
        // EVENT still stays on a single line.
        sb.AppendLine();
        sb.AppendLine(content);


      }
      sb.AppendLine("</EVENTBINDS>");
      // File.WriteAllText creates or overwrites the file and writes UTF-8 without a byte order
      // mark. A missing directory or a locked file raises an IO exception to the caller.
      File.WriteAllText(savePath, sb.ToString());
    }







    /// <summary>
    /// Returns the full XML request text that both send methods send. The parameters serve two
    /// places: inputPars gives names and types to the embedded template and escaped values to the
    /// REQUEST block, and mssqlQuery becomes the template's SQL Server IMPL for builders that
    /// accept it. Example: GET_STREAM_ID with one parameter streamName = a&amp;b and binds off
    /// yields the declaration, the root element, the GET_STREAM_ID EVENT, a REQUEST whose PAR has
    /// TAG streamName and VAL a&amp;amp;b, and RESULTFORMAT EAGLEDBML.
    /// </summary>
    public static string GenerateEventRequest(SubMsgTypeEnum msgSubType,
                                              string mssqlQuery,
                                              MsgTypeEnum msgType = MsgTypeEnum.REGRESSION_TOOL,
                                              IEnumerable<SQLBindInputParameter> inputPars = null,
                                              BindResultFormat resultFormat = BindResultFormat.EAGLEDBML,
                                              bool? useBinds = null
                                             )
    {
      // Stays empty when msgSubType has no case below, in which case the appended text adds
      // nothing.
      string bindEvnet = String.Empty;

      StringBuilder sb = new StringBuilder();
      // The XML declaration and the root element are written with no line breaks. The declaration
      // names UTF-8, but the returned string itself carries no encoding.
      sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
      sb.Append("<EagleDBMLRequest version=\"2\">");
      // The bind events are embedded only when binds are off for this call. An explicit useBinds
      // value overrides the region setting, and null falls back to
      // ZenraRel.UseSQLBindsOnRegion. When binds are on, the request carries only the REQUEST
      // block, so the server must already know the template for this SUB_MSG_TYPE.
      if (!(useBinds ?? ZenraRel.UseSQLBindsOnRegion))
      {
          // This switch mirrors the one in CreateBindFile case for case. The difference is that
          // here the real inputPars and mssqlQuery are passed, so the embedded template carries
          // the caller's SQL Server query. A new sub-type needs a case in both switches.
          switch (msgSubType)
          {
            case SubMsgTypeEnum.GET_AVAILABLE_STREAMS:
              // Parameterless builders ignore inputPars and mssqlQuery. Their template has fixed
              // SQL for both drivers and a self-closing INPUT_PAR, though the REQUEST block below
              // still lists any values the caller passed.
              bindEvnet = GetListAvailableStreamsBindEvent();
              break;

            case SubMsgTypeEnum.GET_AVAILABLE_STAR_EVENTS:
              bindEvnet = GetListAvailableSTAREventsBindEvent();
              break;

            case SubMsgTypeEnum.GET_MODULE_VERSION:
              bindEvnet = GetGetModuleVersionBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.LIST_PACE_JOBS:
              bindEvnet = GetListPACEJobsBindEvent();

              break;

            case SubMsgTypeEnum.GET_LAST_ADDED_WORKFLOW_DETAILS_RECORD:
              bindEvnet = GetLastAddedWorkflowDetailsRecordBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.CHECK_WORKFLOW_DETAILS_RECORD_EXISTANCE:
              bindEvnet = CheckWorkflowDetailsRecordExistanceBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.DELETE_WORKFLOW_DETAILS_RECORD:
              bindEvnet = DeletingWorkflowDetailsRecordBindEvent(inputPars, mssqlQuery);

              break;

            case SubMsgTypeEnum.INSERT_PACE_EVENT_TO_PACE_JOB:
              bindEvnet = InsertingPaceEventToPaceJobBindEvent(inputPars, mssqlQuery);

              break;

            case SubMsgTypeEnum.GET_ALL_EXISTING_INSTANCES:
              bindEvnet = GetAllExistingInstancesBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.GET_SCHEDULE_VERSION:
              bindEvnet = GetScheduleVersionBindEvent();
              break;

            case SubMsgTypeEnum.GET_STREAM_ID:
              bindEvnet = GetStreamIdBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.CHECK_DATA_LOAD:
              bindEvnet = CheckDataLoadBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.XREF_TYPE_OR_ID_CHANGED_WITHOUT_SECURITY_TYPE:
              bindEvnet = XrefTypeOrIdChangedWithoutSecurityTypeBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.XREF_TYPE_OR_ID_CHANGED_WITH_SECURITY_TYPE:
              bindEvnet = XrefTypeOrIdChangedWithSecurityTypeBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.ENTITY_SELECTION_VALUE_OR_TYPE_CHANGED_WITH_ENTITY_COMPOSITION_FILTER:
              bindEvnet = EntitySelectionValueOrTypeChangedEntityCompositionFilterBindEvent(inputPars, mssqlQuery);
              break;
            case SubMsgTypeEnum.ENTITY_SELECTION_VALUE_OR_TYPE_CHANGED_WITH_ENTITY_LIST_FILTER:
              bindEvnet = EntitySelectionValueOrTypeChangedEntityListFilterBindEvent(inputPars, mssqlQuery);
              break;
            case SubMsgTypeEnum.ENTITY_SELECTION_VALUE_OR_TYPE_CHANGED_WITHOUT_FILTER:
              bindEvnet = EntitySelectionValueOrTypeChangedNoFilterBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.GET_SCHEDULES_USING_AC:
              bindEvnet = GetSchedulesUsingACBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.GET_SCHEDULES_USING_AC_FOR_2017:

              bindEvnet = GetSchedulesUsingACFor2017BindEvent(inputPars, mssqlQuery);

              break;

            case SubMsgTypeEnum.GET_SCHEDULES_NOT_USING_AC:
              bindEvnet = GetSchedulesNotUsingACBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.GET_SPD_INSTANCE:
              bindEvnet = GetSPDInstanceBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.CHANGE_TYPE_ONDATA_TO_ONSCHEDULE:
              bindEvnet = ChangeTypeOnDataToOnScheduleBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.DELETE_SCHEDULE_USING_AC:
              bindEvnet = DeleteScheduleUsingACBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.DELETE_SCHEDULE_NOT_USING_AC:
              bindEvnet = DeleteScheduleNotUsingACBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.GET_SCHEDULES_INSTANCE_NOT_USING_AC:
              bindEvnet = GetSchedulesInstanceNotUsingACBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.GET_SCHEDULES_INSTANCE_USING_AC:
              bindEvnet = GetSchedulesInstanceUsingACBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.CREATE_SCHEDULE_USING_AC:
              bindEvnet = InseringPACEEventAndScheduleProcessUsingACBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.CREATE_SCHEDULE_NOT_USING_AC:
              bindEvnet = InseringPACEEventAndScheduleProcessNotUsingACBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.UPDATE_SCHEDULE_NOT_USING_AC:
              bindEvnet = UpdateScheduleNotUsingACBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.UPDATE_SCHEDULE_USING_AC:
              bindEvnet = UpdateScheduleUsingACBindEvent(inputPars, mssqlQuery);
              break;

            case SubMsgTypeEnum.GET_STREAM_NAMES:
              bindEvnet = GetStreamNamesBindEvent();
              break;

            case SubMsgTypeEnum.GET_CM_STREAM_NAMES:
              bindEvnet = GetCMStreamNamesBindEvent();
              break;

            case SubMsgTypeEnum.EAGLE_AUTH_GET_MCBOX_VERSION:
              bindEvnet = EagleAuthGetMCBoxVersionBindEvent();
              break;

            case SubMsgTypeEnum.EAGLE_AUTH_GET_READ_ONLY:
              bindEvnet = EagleAuthGetReadOnlyBindEvent();
              break;

            case SubMsgTypeEnum.EAGLE_AUTH_GET_TIME_ZONE:
              bindEvnet = EagleAuthGetTimeZoneBindEvent();
              break;

            case SubMsgTypeEnum.EAGLE_AUTH_GET_DB_VERSION:
              bindEvnet = EagleAuthGetDBVersionBindEvent();
              break;

            case SubMsgTypeEnum.EAGLE_AUTH_INIT_WELRILOR_INFO:
              bindEvnet = EagleAuthInitWelriLorInfoBindEvent();
              break;

            case SubMsgTypeEnum.EAGLE_AUTH_GET_RAW_SERVICE_FLAG:
              bindEvnet = EagleAuthGetRawServiceFlagBindEvent();
              break;

            case SubMsgTypeEnum.EAGLE_AUTH_CHECK_PROCESS_LOG_PACKAGE:
              bindEvnet = EagleAuthCheckProcessLockPkgBindEvent();
              break;

          }
          // The template goes inside the root element, before REQUEST, so the document order is
          // declaration, root, optional EVENT, REQUEST, RESULTFORMAT.
          sb.Append(bindEvnet);
      }


      sb.Append("<REQUEST>");
      // Formatted by enum name. Every builder passes REGRESSION_TOOL or leaves it as the default,
      // so the embedded template always names REGRESSION_TOOL; a different msgType here makes the
      // REQUEST and the EVENT carry different MSG_TYPE text.
      sb.AppendFormat("<MSG_TYPE>{0}</MSG_TYPE>", msgType);
      sb.AppendFormat("<SUB_MSG_TYPE>{0}</SUB_MSG_TYPE>", msgSubType);
      // INPUT_PAR is always written here as an open and close pair, with nothing inside when
      // inputPars is null or has no items.
      sb.Append("<INPUT_PAR>");

      if (inputPars != null)
      {
        foreach (var par in inputPars)
        {
          sb.Append("<PAR>");
          sb.AppendFormat("<TAG>{0}</TAG>", par.Name);
          // Values are escaped so that XML-special characters survive; for example, a & b's
          // becomes a &amp; b&apos;s. SecurityElement.Escape returns null for a null value, which
          // AppendFormat writes as an empty VAL.
          sb.AppendFormat("<VAL>{0}</VAL>", SecurityElement.Escape(par.Value));
          sb.Append("</PAR>");
        }
      }

      sb.Append("</INPUT_PAR>");
      sb.Append("</REQUEST>");
      // resultFormat is written by its member name, for example TABLE.
      sb.AppendFormat("<RESULTFORMAT>{0}</RESULTFORMAT>", resultFormat.ToString());
      sb.Append("</EagleDBMLRequest>");
      return sb.ToString();
    }

    #region GetListAvailableStreamsBindEvent

    static string GetListAvailableStreamsBindEvent()
    {

      // Fixed query pair with no parameters: distinct stream titles with their direction, delivery
      // format and delivery method, sorted by title. The two statements differ in schema
      // qualification, MSGCENTER_DBO versus MSGCENTER.DBO.
      return GetBindEventTemplate(
      "SELECT DISTINCT msg_stream_title, Stream_Direction, DELIVERY_FORMAT,DELIVERY_METHOD FROM MSGCENTER_DBO.MSG_STREAMS ORDER BY msg_stream_title",
      "SELECT DISTINCT msg_stream_title, Stream_Direction, DELIVERY_FORMAT, DELIVERY_METHOD FROM MSGCENTER.DBO.MSG_STREAMS ORDER BY msg_stream_title",
SubMsgTypeEnum.GET_AVAILABLE_STREAMS);



    }
    #endregion

    #region GetListAvailableSTAREventsBindEVent

    static string GetListAvailableSTAREventsBindEvent()
    {
      // Distinct schedule names in ascending order, with fixed SQL for both drivers and no
      // parameters.
      return GetBindEventTemplate(
        "select distinct t.NAME from MSGCENTER_DBO.SCHEDULE t ORDER BY t.NAME ASC",
        "select distinct t.NAME from MSGCENTER.DBO.schedule t ORDER BY t.NAME ASC",
SubMsgTypeEnum.GET_AVAILABLE_STAR_EVENTS);

    }
    #endregion

    #region GetGetModuleVersionBindEvent

    private static string GetGetModuleVersionBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {

      // The Oracle query takes the row with the highest INSTANCE among rows whose upper-cased
      // PRODUCT_TYPE equals :1, so the bound value must be upper case to match. The ordering is
      // done in the inner query because ROWNUM is assigned before ORDER BY at the same level. The
      // SQL Server side is whatever mssqlQuery the caller passes.
      return GetBindEventTemplate(
      "select VERSION as VERSION from (select * from PACE_MASTERDBO.EAGLE_PRODUCT_VERSION where upper(PRODUCT_TYPE) = :1 order by INSTANCE desc) where ROWNUM <= 1",
      mssqlQuery,
      SubMsgTypeEnum.GET_MODULE_VERSION,
      MsgTypeEnum.REGRESSION_TOOL,
      inputParameters);

    }
    #endregion

    #region MCBox version

    private static string EagleAuthGetMCBoxVersionBindEvent()

    {
      // Returns the latest version for the fixed product_type literal, judged by update_date.
      // Oracle filters an ordered inline view with ROWNUM = 1, and SQL Server uses TOP 1.
      return GetBindEventTemplate(
        "select * from (select version from pace_masterdbo.eagle_product_version where product_type = 'EDM' order by update_date desc) ver where rownum = 1",
        "select TOP 1 version from pace_master.dbo.eagle_product_version where product_type = 'EDM' order by update_date desc",
        SubMsgTypeEnum.EAGLE_AUTH_GET_MCBOX_VERSION);
    }
    #endregion

    #region Read only

    private static string EagleAuthGetReadOnlyBindEvent()

    {
      // Reads sys_value for the fixed sys_item key; no row comes back when that key is absent.
      return GetBindEventTemplate(
        "Select sys_value from pace_masterdbo.pace_system where sys_item = 216",
        "Select sys_value from pace_master.dbo.pace_system where sys_item = 216",
        SubMsgTypeEnum.EAGLE_AUTH_GET_READ_ONLY);
    }
    #endregion

    #region Get time zone

    private static string EagleAuthGetTimeZoneBindEvent()

    {
      // Each driver returns one row of three columns: the time zone as TZO, plus literal DBTYPE
      // and OSType values that show which query ran. On Oracle, TZO is the session's
      // SESSIONTIMEZONE, a string such as +03:00. On SQL Server, datepart(tz) gives the current
      // offset in minutes, for example 180 for UTC+3.
      return GetBindEventTemplate(
        @"select SESSIONTIMEZONE AS TZO, 'ORACLE' AS DBTYPE, 'UNIX' AS OSType FROM dual",
        @"select datepart(tz,SYSDATETIMEOFFSET()) AS TZO,'MSSQL' AS DBTYPE, 'WIN' AS OSType ",
        SubMsgTypeEnum.EAGLE_AUTH_GET_TIME_ZONE);
    }
    #endregion

    #region Get DB version

    private static string EagleAuthGetDBVersionBindEvent()

    {
      // Oracle returns each v$version banner that starts with Oracle; SQL Server returns @@VERSION
      // cut to at most 255 characters by the cast.
      return GetBindEventTemplate(
        "SELECT banner version_info FROM v$version WHERE banner LIKE 'Oracle%'",
        "SELECT CAST(@@VERSION AS VARCHAR(255)) version_info",
        SubMsgTypeEnum.EAGLE_AUTH_GET_DB_VERSION);
    }
    #endregion

    #region Init WelriLor

    private static string EagleAuthInitWelriLorInfoBindEvent()

    {
      // Returns every row whose product_type is one of the two listed values and whose update_date
      // equals the newest update_date across both types, so rows tied at that moment all come
      // back. The Oracle text is split into two concatenated strings, and the first one ends in a
      // space so that WHERE stays a separate word.
      return GetBindEventTemplate(
        @"SELECT version, product_type, comments, update_date from pace_masterdbo.eagle_product_version " +
        @"WHERE (product_type = 'WELRILOR' OR product_type = 'WELRILOR-WITHOUT-OVERLAYS') AND update_date = (select max(update_date) FROM pace_masterdbo.eagle_product_version WHERE product_type = 'WELRILOR-WITHOUT-OVERLAYS' OR product_type = 'WELRILOR')",
        @"SELECT version, product_type, comments, update_date from pace_master.dbo.eagle_product_version WHERE (product_type = 'WELRILOR' OR product_type = 'WELRILOR-WITHOUT-OVERLAYS') AND update_date = (select max(update_date) FROM pace_master.dbo.eagle_product_version WHERE product_type = 'WELRILOR-WITHOUT-OVERLAYS' OR product_type = 'WELRILOR')",
        SubMsgTypeEnum.EAGLE_AUTH_INIT_WELRILOR_INFO);
    }
    #endregion

    #region Get raw service falg

    private static string EagleAuthGetRawServiceFlagBindEvent()
    {
      // Both drivers return a single count column named is_rs_setup. Oracle counts database users
      // with the given name, SQL Server counts databases whose name starts with the given prefix,
      // and 0 means none were found.
      return GetBindEventTemplate(
        @"select count(*) is_rs_setup from DBA_USERS where USERNAME = 'DM2DBO'",

        @"select count(*) is_rs_setup from sys.databases where name like 'DM2%'",
         SubMsgTypeEnum.EAGLE_AUTH_GET_RAW_SERVICE_FLAG);
    }
    #endregion

    #region Check process log package

    private static string EagleAuthCheckProcessLockPkgBindEvent()
    {
      // Oracle only: counts dba_objects rows with that owner and object name. The empty second
      // query omits the OLEDB IMPL, so the template has no SQL Server statement.
      return GetBindEventTemplate(
        @"select count(*) cnt from dba_objects where owner = 'DM2DBO' and object_name = 'DM2_LOCK_PKG'",
        "",
         SubMsgTypeEnum.EAGLE_AUTH_CHECK_PROCESS_LOG_PACKAGE);
    }
    #endregion


    #region GetAllExistingInstancesBindEvent

    private static string GetAllExistingInstancesBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {

      // Returns instance, update source and update date, formatted as YYYY-MM-DD HH24:MI:SS, for
      // WORKFLOW_DETAILS rows whose INSTANCE is in the list bound to :1. XMLTABLE evaluates the
      // bound string as an XQuery sequence, so a value such as 10,11,12 yields three rows, and
      // to_number turns each item back into a number. Ids that do not exist are simply absent from
      // the result.
      return GetBindEventTemplate(
      "SELECT INSTANCE, UPDATE_SOURCE, TO_CHAR(UPDATE_DATE, 'YYYY-MM-DD HH24:MI:SS') AS UPDATE_DATE FROM RULESDBO.WORKFLOW_DETAILS WHERE INSTANCE IN (SELECT to_number(column_value) FROM xmltable(:1))",
      mssqlQuery,
      SubMsgTypeEnum.GET_ALL_EXISTING_INSTANCES,
      MsgTypeEnum.REGRESSION_TOOL,
      inputParameters);

    }
    #endregion

    #region GetListPACEJobsBindEvent

    private static string GetListPACEJobsBindEvent()
    {
      // Lists process definitions attached to the event whose PROCESS_DESC is PROCESS_ENGINE,
      // sorted by name. The scalar subquery must match one event: none gives an empty result, and
      // more than one raises an error in both databases.
      return GetBindEventTemplate(
        "SELECT INSTANCE,PROCESS_NAME FROM PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF where EVENT_INSTANCE = (select INSTANCE from pace_masterdbo.events where PROCESS_DESC = 'PROCESS_ENGINE') order by PROCESS_NAME asc",
        "SELECT INSTANCE,PROCESS_NAME FROM PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF where EVENT_INSTANCE = (select INSTANCE from pace_master.dbo.events where PROCESS_DESC = 'PROCESS_ENGINE') order by PROCESS_NAME asc",
SubMsgTypeEnum.LIST_PACE_JOBS);
    }
    #endregion
    #region GetLastAddedWorkflowDetailsRecordBindEvent

    private static string GetLastAddedWorkflowDetailsRecordBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
     
      // Finds the newest WORKFLOW_DETAILS row (highest INSTANCE) of the workflow referenced by the
      // process definition whose INSTANCE is :1. It works inside out: the process definition's
      // REFERENCE_INSTANCE gives the workflow, MAX picks that workflow's last detail row, and the
      // outer select returns the row with its date formatted as text. If the workflow has no
      // detail rows, MAX is null and nothing is returned.
      return GetBindEventTemplate(
      "SELECT INSTANCE, UPDATE_SOURCE, TO_CHAR(UPDATE_DATE, 'YYYY-MM-DD HH24:MI:SS') AS UPDATE_DATE " +
      "FROM RULESDBO.WORKFLOW_DETAILS " +
      "WHERE INSTANCE = (SELECT MAX(INSTANCE) FROM RULESDBO.WORKFLOW_DETAILS WHERE WF_INSTANCE = ( " +
      "SELECT wf.INSTANCE " +
      "FROM RULESDBO.WORKFLOW wf, PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF def " +
      "where def.REFERENCE_INSTANCE = wf.INSTANCE and def.INSTANCE = :1 ) ) ",
      mssqlQuery,
      SubMsgTypeEnum.GET_LAST_ADDED_WORKFLOW_DETAILS_RECORD,
      MsgTypeEnum.REGRESSION_TOOL, inputParameters);

    }
    #endregion

    #region CheckWorkflowDetailsRecordExistanceBindEvent

    private static string CheckWorkflowDetailsRecordExistanceBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {

      // Returns one row with COUNT: 0 when no WORKFLOW_DETAILS row has INSTANCE :1, otherwise the
      // number of matching rows.
      return GetBindEventTemplate(
        "SELECT COUNT(*) AS COUNT from RULESDBO.WORKFLOW_DETAILS where INSTANCE = :1",

      mssqlQuery,
      SubMsgTypeEnum.CHECK_WORKFLOW_DETAILS_RECORD_EXISTANCE,
      MsgTypeEnum.REGRESSION_TOOL, inputParameters);
    }
    #endregion

    #region DeletingWorkflowDetailsRecordBindEvent

    private static string DeletingWorkflowDetailsRecordBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Builds a PL/SQL block that deletes the WORKFLOW_DETAILS record bound as :1. When the
      // record's run group is above 1, the block first redirects rows whose NEXT_GROUP_SUCCESS or
      // NEXT_GROUP_FAIL equals that group to the deleted record's own next values. Example:
      // deleting a record in group 3 whose next values are 0 and -1 turns a NEXT_GROUP_SUCCESS of
      // 3 into 0 and a NEXT_GROUP_FAIL of 3 into -1.
      var query = new StringBuilder();
      query.AppendLine("DECLARE");
      query.AppendLine("wf_instance int;");
      query.AppendLine("runGroup int;");
      // These defaults are overwritten by the selects in the relinking branch before any update
      // uses them.
      query.AppendLine("NEXT_GROUP_SUCCESS_VAL int := 0;");
      query.AppendLine("NEXT_GROUP_FAIL_VAL int := -1;");
      query.AppendLine("recordInstance int := :1;");
      query.AppendLine("BEGIN");

      // SELECT INTO raises NO_DATA_FOUND when no row has that INSTANCE, so an unknown id fails the
      // whole block before anything is changed.
      query.AppendLine("SELECT RUN_GROUP into runGroup from RULESDBO.WORKFLOW_DETAILS where INSTANCE = recordInstance;");
      query.AppendLine("SELECT WF_INSTANCE into wf_instance from RULESDBO.WORKFLOW_DETAILS where INSTANCE = recordInstance;");

      // A record in group 1 or below skips the relinking and is deleted directly.
      query.AppendLine("IF (runGroup > 1) THEN ");


      query.AppendLine("SELECT RULESDBO.WORKFLOW_DETAILS.NEXT_GROUP_SUCCESS into NEXT_GROUP_SUCCESS_VAL from RULESDBO.WORKFLOW_DETAILS where RULESDBO.WORKFLOW_DETAILS.INSTANCE = recordInstance;");
      query.AppendLine("SELECT RULESDBO.WORKFLOW_DETAILS.NEXT_GROUP_FAIL into NEXT_GROUP_FAIL_VAL from RULESDBO.WORKFLOW_DETAILS where RULESDBO.WORKFLOW_DETAILS.INSTANCE = recordInstance;");

      query.AppendLine("UPDATE RULESDBO.WORKFLOW_DETAILS SET NEXT_GROUP_SUCCESS = NEXT_GROUP_SUCCESS_VAL where NEXT_GROUP_SUCCESS = runGroup AND WF_INSTANCE = wf_instance;");


      query.AppendLine("UPDATE RULESDBO.WORKFLOW_DETAILS SET NEXT_GROUP_FAIL = NEXT_GROUP_FAIL_VAL where NEXT_GROUP_FAIL = runGroup AND WF_INSTANCE = wf_instance;");
      query.AppendLine("END IF;");

      // The delete runs last, after both next values were read into variables and the pointers
      // were redirected.
      query.AppendLine("DELETE FROM RULESDBO.WORKFLOW_DETAILS WHERE INSTANCE = recordInstance;");

      query.AppendLine("END;");

      return GetBindEventTemplate(query.ToString(), mssqlQuery, SubMsgTypeEnum.DELETE_WORKFLOW_DETAILS_RECORD, MsgTypeEnum.REGRESSION_TOOL, inputParameters);
    }
    #endregion

    #region InsertingPaceEventToPaceJobBindEvent

    private static string InsertingPaceEventToPaceJobBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {


      var query = new StringBuilder();

      // Builds a PL/SQL block that appends a WORKFLOW_DETAILS row as the next run group of the
      // workflow referenced by process definition :1. It finds the highest RUN_GROUP, allocates a
      // new INSTANCE, and inserts the row with RUN_GROUP one higher. Example: with groups up to 3,
      // the new row gets RUN_GROUP 4 and inherits the next values of the last group-3 row, and
      // group-3 rows are pointed at 4; with no rows yet, it gets RUN_GROUP 1 with 0 and -1.
      query.AppendLine("DECLARE wf_det_instance int; wf_instance int; runGroupCounter int; det_instance int; NEXT_GROUP_SUCCESS_VAL int := 0; NEXT_GROUP_FAIL_VAL int := -1; begin ");

      query.AppendLine("SELECT MAX(RULESDBO.WORKFLOW_DETAILS.RUN_GROUP) into runGroupCounter from RULESDBO.WORKFLOW_DETAILS, RULESDBO.WORKFLOW, PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF where PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF.REFERENCE_INSTANCE = RULESDBO.WORKFLOW.INSTANCE AND PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF.REFERENCE_INSTANCE = RULESDBO.WORKFLOW_DETAILS.WF_INSTANCE AND PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF.INSTANCE = :1;");

      // MAX over no rows returns NULL rather than raising an error, so a workflow with no detail
      // rows starts from 0 and the new row lands in group 1.
      query.AppendLine("IF (runGroupCounter IS NULL) THEN runGroupCounter := 0;");
      query.AppendLine("END IF;");

      // The allocation call fills wf_det_instance, which then becomes the key of the inserted row.
      query.AppendLine("PACE_MASTERDBO.GETUPLDNEXTINSTANCE('RULESDBO.WORKFLOW_DETAILS','ZZZ',1,wf_det_instance);");
      // Unlike the MAX query above, this SELECT INTO raises NO_DATA_FOUND if :1 matches no process
      // definition, which fails the block before the insert.
      query.AppendLine("SELECT wf.INSTANCE into wf_instance FROM RULESDBO.WORKFLOW wf, PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF def where def.REFERENCE_INSTANCE = wf.INSTANCE and def.INSTANCE = :1;");


      query.AppendLine("IF (runGroupCounter > 0) THEN");

      // When several rows share the last group, the one with the highest INSTANCE supplies the
      // next-group values that the new row inherits.
      query.AppendLine("SELECT MAX(RULESDBO.WORKFLOW_DETAILS.INSTANCE) into det_instance from RULESDBO.WORKFLOW_DETAILS, PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF, RULESDBO.WORKFLOW where PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF.REFERENCE_INSTANCE = RULESDBO.WORKFLOW.INSTANCE AND PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF.REFERENCE_INSTANCE = RULESDBO.WORKFLOW_DETAILS.WF_INSTANCE AND PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF.INSTANCE = :1 AND RULESDBO.WORKFLOW_DETAILS.RUN_GROUP = runGroupCounter;");
      query.AppendLine("SELECT RULESDBO.WORKFLOW_DETAILS.NEXT_GROUP_SUCCESS into NEXT_GROUP_SUCCESS_VAL from RULESDBO.WORKFLOW_DETAILS where RULESDBO.WORKFLOW_DETAILS.INSTANCE = det_instance;");
      query.AppendLine("SELECT RULESDBO.WORKFLOW_DETAILS.NEXT_GROUP_FAIL into NEXT_GROUP_FAIL_VAL from RULESDBO.WORKFLOW_DETAILS where RULESDBO.WORKFLOW_DETAILS.INSTANCE = det_instance;");
      // Sets both pointers of the matched last-group rows to runGroupCounter + 1, the group number
      // the new row is inserted with.
      query.AppendLine("UPDATE RULESDBO.WORKFLOW_DETAILS det SET det.NEXT_GROUP_SUCCESS  = runGroupCounter + 1, det.NEXT_GROUP_FAIL  = runGroupCounter + 1 where det.RUN_GROUP = runGroupCounter AND det.WF_INSTANCE = wf_instance;");

      // Re-sets the declared defaults, so a row in the first group always gets 0 and -1.
      query.AppendLine("ELSE NEXT_GROUP_SUCCESS_VAL := 0; NEXT_GROUP_FAIL_VAL := -1;");
      query.AppendLine("END IF;");


      query.AppendLine("INSERT INTO RULESDBO.WORKFLOW_DETAILS (INSTANCE, WF_INSTANCE, WF_EVENT_TYPE, SD_INSTANCE, RUN_GROUP, NEXT_GROUP_SUCCESS, NEXT_GROUP_FAIL, UPDATE_SOURCE, UPDATE_DATE, RUN_PARAMETERS, BATCH_SIZE, WFD_OPTIONS, SRC_INTFC_INST) ");

      // SD_INSTANCE comes from a scalar subquery on REFERENCE_INSTANCE = :2, so :2 must match at
      // most one process definition. :3 fills UPDATE_SOURCE and :4 fills RUN_PARAMETERS, and
      // constants fill WF_EVENT_TYPE, BATCH_SIZE, WFD_OPTIONS and SRC_INTFC_INST.
      query.AppendLine("VALUES (wf_det_instance , wf_instance, 'R', (select INSTANCE from PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF where PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF.REFERENCE_INSTANCE = :2 ), runGroupCounter + 1, NEXT_GROUP_SUCCESS_VAL, NEXT_GROUP_FAIL_VAL, :3, SYSDATE, :4, 1, 0, -10); ");

      query.AppendLine("END;");

      return GetBindEventTemplate(query.ToString(), mssqlQuery, SubMsgTypeEnum.INSERT_PACE_EVENT_TO_PACE_JOB, MsgTypeEnum.REGRESSION_TOOL, inputParameters);
    }
    #endregion

    #region CheckDataLoadBindEvent

    private static string CheckDataLoadBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Returns the entity_id values from the list bound to :1 that exist in rulesdbo.entity, so
      // comparing the result with the input shows which ids are missing. The list is read through
      // XMLTABLE in the same way as in GetAllExistingInstancesBindEvent.
      return GetBindEventTemplate(
        "SELECT e.entity_id as entity_id FROM rulesdbo.entity e WHERE e.entity_id in (SELECT to_number(column_value) FROM xmltable(:1))",
        mssqlQuery,
        SubMsgTypeEnum.CHECK_DATA_LOAD,
        MsgTypeEnum.REGRESSION_TOOL, inputParameters);

    }
    #endregion

    #region XrefTypeOrIdChangedWithoutSecurityTypeBindEvent

    private static string XrefTypeOrIdChangedWithoutSecurityTypeBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Searches cross-references by upper-cased xref_security_id with LIKE :1 and returns at most
      // 250 rows. The pattern should be upper case and may use the % and _ wildcards. rtrim
      // removes trailing blanks from the returned type and id.
      return GetBindEventTemplate(
        "SELECT rtrim(x.xref_type) as xref_security_type, rtrim(x.xref_security_id) as xref_security_id, x.security_alias as security_alias FROM securitydbo.xreference x WHERE upper(x.xref_security_id) LIKE :1 AND ROWNUM <= 250",
        mssqlQuery,
        SubMsgTypeEnum.XREF_TYPE_OR_ID_CHANGED_WITHOUT_SECURITY_TYPE,
        MsgTypeEnum.REGRESSION_TOOL,
        inputParameters);
    }
    #endregion

    #region XrefTypeOrIdChangedWithSecurityTypeBindEvent

    private static string XrefTypeOrIdChangedWithSecurityTypeBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Same search as the variant without a security type, plus an exact match of
      // upper(xref_type) against :2. There is no ORDER BY, so when more than 250 rows match, which
      // 250 come back is not defined.
      return GetBindEventTemplate(
        "SELECT rtrim(x.xref_type) as xref_security_type, rtrim(x.xref_security_id) as xref_security_id, x.security_alias as security_alias FROM securitydbo.xreference x WHERE upper(x.xref_security_id) like :1 AND upper(x.xref_type) = :2 AND ROWNUM <= 250",
        mssqlQuery,
        SubMsgTypeEnum.XREF_TYPE_OR_ID_CHANGED_WITH_SECURITY_TYPE,
        MsgTypeEnum.REGRESSION_TOOL,
        inputParameters);
    }
    #endregion

    #region EntitySelectionValueOrTypeChangedEntityListFilterBindEvent

    private static string EntitySelectionValueOrTypeChangedEntityListFilterBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Returns entity ids whose trimmed, upper-cased value matches LIKE :1, limited to
      // entity_type LIST and to at most 250 rows.
      return GetBindEventTemplate(
        "SELECT rtrim(e.entity_id) as entity_id FROM rulesdbo.entity e WHERE upper(rtrim(e.entity_id)) LIKE :1 AND e.entity_type = 'LIST' AND ROWNUM <= 250",
mssqlQuery,
        SubMsgTypeEnum.ENTITY_SELECTION_VALUE_OR_TYPE_CHANGED_WITH_ENTITY_LIST_FILTER,
        MsgTypeEnum.REGRESSION_TOOL,
        inputParameters);
    }
    #endregion

    #region EntitySelectionValueOrTypeChangedEntityCompositionBindEvent

    private static string EntitySelectionValueOrTypeChangedEntityCompositionFilterBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Same search, limited to the four entity types in the IN list.
      return GetBindEventTemplate(
        "SELECT rtrim(e.entity_id) as entity_id FROM rulesdbo.entity e WHERE upper(rtrim(e.entity_id)) LIKE :1 AND e.entity_type in ('COMP', 'CTRC', 'PORT', 'AGG') AND ROWNUM <= 250",
mssqlQuery,
        SubMsgTypeEnum.ENTITY_SELECTION_VALUE_OR_TYPE_CHANGED_WITH_ENTITY_COMPOSITION_FILTER,
        MsgTypeEnum.REGRESSION_TOOL,
        inputParameters);
    }
    #endregion

    #region EntitySelectionValueOrTypeChangedBindEvent

    private static string EntitySelectionValueOrTypeChangedNoFilterBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Same search with no entity_type filter; the three entity-selection builders differ only in
      // that clause and their sub-type.
      return GetBindEventTemplate(
        "SELECT rtrim(e.entity_id) as entity_id FROM rulesdbo.entity e WHERE upper(rtrim(e.entity_id)) LIKE :1 AND ROWNUM <= 250",
mssqlQuery,
        SubMsgTypeEnum.ENTITY_SELECTION_VALUE_OR_TYPE_CHANGED_WITHOUT_FILTER,
        MsgTypeEnum.REGRESSION_TOOL,
        inputParameters);
    }
    #endregion

    #region GetSchedulesUsingACBindEvent

    private static string GetSchedulesUsingACBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Joins schedule definitions to their process definitions and keeps those whose PROCESS_NAME
      // is in the list bound to :1. xmlcast turns each XQuery item into VARCHAR(200), so names are
      // passed as XQuery string literals such as "a","b". The left join gives one row per
      // parameter row, and a schedule with no parameters still appears once, with PARAMETER_TYPE
      // and NUMBER_VALUE null.
      return GetBindEventTemplate(
        "SELECT def.INSTANCE, def.SCHEDULE_COMMENTS,def.STOP_TIME, def.START_TIME, def.TIME_FREQ, def.ENABLE, params.PARAMETER_TYPE, params.NUMBER_VALUE FROM PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF espd, PACE_MASTERDBO.EGL_SCHED_DEF def left JOIN PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS params ON params.SD_INSTANCE = def.INSTANCE where def.SPD_INSTANCE = espd.INSTANCE and espd.PROCESS_NAME in (SELECT xmlcast(column_value as VARCHAR(200)) FROM xmltable(:1))",

mssqlQuery,
        SubMsgTypeEnum.GET_SCHEDULES_USING_AC,
        MsgTypeEnum.REGRESSION_TOOL,
        inputParameters);
    }
    #endregion

    #region GetSchedulesUsingACFor2017BindEvent

    private static string GetSchedulesUsingACFor2017BindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Same columns as GetSchedulesUsingACBindEvent, but the list bound to :1 is matched directly
      // against def.SCHEDULE_COMMENTS, and EGL_SCHED_PROCESS_DEF is not joined.
      return GetBindEventTemplate(
        "SELECT def.INSTANCE, def.SCHEDULE_COMMENTS, def.STOP_TIME, def.START_TIME, def.TIME_FREQ, def.ENABLE, params.PARAMETER_TYPE, params.NUMBER_VALUE FROM PACE_MASTERDBO.EGL_SCHED_DEF def left JOIN PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS params ON params.SD_INSTANCE = def.INSTANCE where def.SCHEDULE_COMMENTS in (SELECT xmlcast(column_value as VARCHAR(200)) FROM xmltable(:1))",
mssqlQuery,
        SubMsgTypeEnum.GET_SCHEDULES_USING_AC_FOR_2017,
        MsgTypeEnum.REGRESSION_TOOL,
        inputParameters);
    }
    #endregion

    #region GetSchedulesNotUsingACBindEvent

    private static string GetSchedulesNotUsingACBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Reads SCHEDULE_DEF rows whose trimmed custom_proc_name is among the trimmed items of the
      // list bound to :1, so padding in either the stored name or the input does not prevent a
      // match.
      return GetBindEventTemplate(
        "SELECT def.INSTANCE, def.custom_proc_name, def.STOP_TIME, def.START_TIME, def.TIME_FREQ, def.ENABLE, def.sched_user_data FROM PACE_MASTERDBO.SCHEDULE_DEF def where TRIM(def.custom_proc_name) in (SELECT TRIM(column_value) FROM xmltable(:1))",
mssqlQuery,
        SubMsgTypeEnum.GET_SCHEDULES_NOT_USING_AC,
        MsgTypeEnum.REGRESSION_TOOL,
       inputParameters);
    }
    #endregion

    #region GetSPDInstanceBindEvent
    private static string GetSPDInstanceBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Returns the highest SPD_INSTANCE among EGL_SCHED_DEF rows whose SCHEDULE_COMMENTS equals
      // :1. MAX always yields exactly one row, which is null when nothing matches.
      return GetBindEventTemplate(

        "SELECT MAX(def.SPD_INSTANCE) FROM PACE_MASTERDBO.EGL_SCHED_DEF def where def.SCHEDULE_COMMENTS = :1",
mssqlQuery,
            SubMsgTypeEnum.GET_SPD_INSTANCE,
           MsgTypeEnum.REGRESSION_TOOL,
           inputParameters);
    }
    #endregion

    #region ChangeTypeOnDataToOnScheduleBindEvent
    private static string ChangeTypeOnDataToOnScheduleBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Builds a PL/SQL block that sets FREQ_TYPE to 3 on EGL_SCHED_DEF rows whose
      // SCHEDULE_COMMENTS equals :1, but only when a table named EGL_SCHED_DEF_RUNPARAMS exists;
      // otherwise it does nothing and still succeeds. The bound value is copied into
      // scheduleComment and passed with USING because the :1 inside the dynamic text is a separate
      // placeholder.
      var query = new StringBuilder();
      query.AppendLine("DECLARE");
      query.AppendLine("l_new_spd_instance int;");
      query.AppendLine("tableCounter int;");
      query.AppendLine("scheduleComment VARCHAR(200) := :1;");
      // The existence check looks at TABLE_NAME only, so a table of that name under any owner
      // counts.
      query.AppendLine("BEGIN select count(*) INTO tableCounter FROM dba_tables WHERE TABLE_NAME = 'EGL_SCHED_DEF_RUNPARAMS';");
      query.AppendLine("IF (tableCounter > 0) THEN EXECUTE IMMEDIATE 'UPDATE PACE_MASTERDBO.EGL_SCHED_DEF def SET def.FREQ_TYPE = 3 where def.SCHEDULE_COMMENTS = :1' USING scheduleComment; END IF;");

      query.AppendLine("END;");

      return GetBindEventTemplate(query.ToString(), mssqlQuery, SubMsgTypeEnum.CHANGE_TYPE_ONDATA_TO_ONSCHEDULE, MsgTypeEnum.REGRESSION_TOOL, inputParameters);
    }
    #endregion

    #region DeleteScheduleUsingACBindEvent
    private static string DeleteScheduleUsingACBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Builds a PL/SQL block that removes schedule :1: its EGL_SCHED_DEF row and its parameter
      // rows of types 1 and 8. After that it deletes either the schedule's run-parameter rows,
      // when that table exists, or the process definitions named :2. Parameter rows of other types
      // are left in place.
      var query = new StringBuilder();
      query.AppendLine("DECLARE");
      query.AppendLine("tableCounter INT;");
      query.AppendLine("scheduleInstance INT := :1;");
      query.AppendLine("processName VARCHAR(200) := :2;");
      query.AppendLine("BEGIN ");

      query.AppendLine("DELETE FROM PACE_MASTERDBO.EGL_SCHED_DEF def where def.INSTANCE = scheduleInstance; ");
      query.AppendLine("DELETE FROM PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS params where params.SD_INSTANCE = scheduleInstance and (params.PARAMETER_TYPE = 1 or params.PARAMETER_TYPE = 8); ");
      query.AppendLine("SELECT count(*) into tableCounter from dba_tables where TABLE_NAME = 'EGL_SCHED_DEF_RUNPARAMS'; ");
      // The run-parameters table is referenced only inside EXECUTE IMMEDIATE, so the block still
      // compiles on databases where that table does not exist.
      query.AppendLine("IF (tableCounter > 0) THEN EXECUTE IMMEDIATE 'DELETE FROM PACE_MASTERDBO.EGL_SCHED_DEF_RUNPARAMS WHERE PACE_MASTERDBO.EGL_SCHED_DEF_RUNPARAMS.SD_INSTANCE = :1' USING scheduleInstance; ");
      query.AppendLine("ELSE ");
      // This delete matches by PROCESS_NAME alone, so every process definition with that name is
      // removed.
      query.AppendLine("DELETE from PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF espd where espd.PROCESS_NAME = processName; ");
      query.AppendLine("END IF; ");
      query.AppendLine("END;");


      return GetBindEventTemplate(query.ToString(), mssqlQuery, SubMsgTypeEnum.DELETE_SCHEDULE_USING_AC, MsgTypeEnum.REGRESSION_TOOL, inputParameters);
    }
    #endregion

    #region DeleteScheduleNotUsingACBindEvent
    private static string DeleteScheduleNotUsingACBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Builds a single DELETE of the SCHEDULE_DEF row with INSTANCE :1, wrapped in BEGIN and END
      // like the other write blocks. A missing row is not an error.
      var query = new StringBuilder();

      query.AppendLine("BEGIN ");

      query.AppendLine("DELETE from PACE_MASTERDBO.SCHEDULE_DEF def where def.INSTANCE = :1; ");

      query.AppendLine("END;");


      return GetBindEventTemplate(query.ToString(), mssqlQuery, SubMsgTypeEnum.DELETE_SCHEDULE_NOT_USING_AC, MsgTypeEnum.REGRESSION_TOOL, inputParameters);
    }
    #endregion

    #region GetSchedulesInstanceUsingACBindEvent
    private static string GetSchedulesInstanceUsingACBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Returns the highest EGL_SCHED_DEF INSTANCE whose SCHEDULE_COMMENTS equals :1, as one row
      // that is null when nothing matches.
      return GetBindEventTemplate(

          "SELECT MAX(def.INSTANCE) FROM PACE_MASTERDBO.EGL_SCHED_DEF def where def.SCHEDULE_COMMENTS = :1",
mssqlQuery,
              SubMsgTypeEnum.GET_SCHEDULES_INSTANCE_USING_AC,
             MsgTypeEnum.REGRESSION_TOOL,
             inputParameters);
    }
    #endregion

    #region GetSchedulesInstanceNotUsingACBindEvent
    private static string GetSchedulesInstanceNotUsingACBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Returns the highest SCHEDULE_DEF INSTANCE whose trimmed custom_proc_name equals the
      // trimmed :1, as one row that is null when nothing matches.
      return GetBindEventTemplate(

        "SELECT MAX(def.INSTANCE) FROM PACE_MASTERDBO.SCHEDULE_DEF def where TRIM(def.custom_proc_name) = TRIM(:1)",
mssqlQuery,
            SubMsgTypeEnum.GET_SCHEDULES_INSTANCE_NOT_USING_AC,
           MsgTypeEnum.REGRESSION_TOOL,
           inputParameters);
    }
    #endregion

    #region GetScheduleVersionBindEvent

    private static string GetScheduleVersionBindEvent()
    {
      // Calls the scheduler version function. Oracle needs FROM dual for a select that only calls
      // a function, while SQL Server does not.
      return GetBindEventTemplate(
        "select pace_masterdbo.EAGLE_SCHEDULER.GET_SCHED_VERSION() as version from dual",
        "SELECT PACE_MASTER.DBO.EAGLE_SCHEDULER.GET_SCHED_VERSION() as version",
      SubMsgTypeEnum.GET_SCHEDULE_VERSION);
    }
    #endregion

    #region GetStreamIdBindEvent
    private static string GetStreamIdBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)

    {
      // Returns the MSG_STREAM_ID of the stream whose title equals :1, as an exact comparison with
      // no wildcards.
      return GetBindEventTemplate(

           "SELECT def.MSG_STREAM_ID FROM MSGCENTER_DBO.MSG_STREAMS def where def.MSG_STREAM_TITLE = :1",
mssqlQuery,
               SubMsgTypeEnum.GET_STREAM_ID,
              MsgTypeEnum.REGRESSION_TOOL,
              inputParameters);
    }
    #endregion

    #region InseringPACEEventAndScheduleProcessUsingACBindEvent
    private static string InseringPACEEventAndScheduleProcessUsingACBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Builds a PL/SQL block that creates a schedule. It allocates an EGL_SCHED_DEF instance,
      // picks a process definition, inserts the schedule with FREQ_TYPE 3, adds its parameter
      // rows, and adds a run-parameters row when that table exists. If EGL_SCHED_DEF_RUNPARAMS
      // exists, the schedule reuses the process definition passed as :1; otherwise a new one is
      // allocated and inserted, named :2, with its APP_ID taken from the stream titled :4.
      var query = new StringBuilder();
      query.AppendLine("DECLARE ");

      query.AppendLine("l_new_spd_instance int;");
      query.AppendLine("l_new_sd_instance int;");
      query.AppendLine("tableCounter int;");
      // Binds :1 to :17 are copied into local variables first, so the body and the dynamic
      // statement at the end refer to names, and each placeholder appears only once in the text.
      query.AppendLine("stream_spd_instance int := :1;");
      query.AppendLine("processName VARCHAR(100) := :2;");
      query.AppendLine("stream_id VARCHAR(100) := :3;");
      query.AppendLine("stream_spd_instanceKey VARCHAR(100) := :4;");
      query.AppendLine("time_freq_in_seconds INT := :5;");
      query.AppendLine("enableParam INT := :6;");
      query.AppendLine("startTime VARCHAR(100) := :7;");
      query.AppendLine("stopTime VARCHAR(100) := :8;");
      query.AppendLine("user VARCHAR(100) := :9;");
      query.AppendLine("isOnMonday NUMBER := :10;");
      query.AppendLine("isOnTuesday NUMBER := :11;");
      query.AppendLine("isOnWednesday NUMBER := :12;");
      query.AppendLine("isOnThursday NUMBER := :13;");
      query.AppendLine("isOnFriday NUMBER := :14;");
      query.AppendLine("isOnSaturday NUMBER := :15;");
      query.AppendLine("isOnSunday NUMBER := :16;");
      query.AppendLine("allowConcurrentRuns NUMBER := :17;");
      query.AppendLine("BEGIN");
      // Checked once at the start and used twice: to choose the process definition and to decide
      // on the run-parameters insert at the end.
      query.AppendLine("SELECT count(*) INTO tableCounter from dba_tables WHERE TABLE_NAME = 'EGL_SCHED_DEF_RUNPARAMS';");

      // Allocated before the branch because the schedule row and its parameter rows need it on
      // both paths.
      query.AppendLine("PACE_MASTERDBO.GETUPLDNEXTINSTANCE('PACE_MASTERDBO.EGL_SCHED_DEF','ZZZ',1,l_new_sd_instance);");

      query.AppendLine("IF (tableCounter > 0) THEN l_new_spd_instance := stream_spd_instance; ");
      query.AppendLine("ELSE");
      query.AppendLine("PACE_MASTERDBO.GETUPLDNEXTINSTANCE('PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF', 'ZZZ', 1, l_new_spd_instance);");

      query.AppendLine("INSERT INTO PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF (INSTANCE, PROCESS_NAME, DESCRIPTION, EVENT_INSTANCE, USER_DATA, APP_ID, PURGE_FLAG, CREATE_SOURCE, CREATE_DATE, UPDATE_SOURCE, UPDATE_DATE, REFERENCE_INSTANCE) ");

      // APP_ID comes from a scalar subquery on MSG_STREAM_TITLE = :4, so :4 must match at most one
      // stream. The event instance is the one whose PROCESS_DESC is MESSAGE_STREAM. USER_DATA is
      // built by concatenation, so for a processName of X it ends with X.profile.
      query.AppendLine("VALUES (l_new_spd_instance, processName, 'RT generated PACE event for ' || processName || ' schedule', (select e.INSTANCE from PACE_MASTERDBO.events e where e.PROCESS_DESC = 'MESSAGE_STREAM'), 'STREAM_ID=' || stream_id || ',PROF=1176~welrilor_autotest_workflow~1166~' || processName || '.profile', (select APP_ID from MSGCENTER_DBO.MSG_STREAMS where MSG_STREAM_TITLE = stream_spd_instanceKey), 0, 'RT', SYSDATE, 'RT', SYSDATE, 0); ");

      query.AppendLine("END IF;");

      query.AppendLine("INSERT INTO PACE_MASTERDBO.egl_sched_def(instance, spd_instance ,schedule_comments, freq_type, time_freq, priority, enable, create_source, update_source, create_date, update_date, begins_on_date, start_of_day_time, start_time, stop_time) ");
      // startTime and stopTime must be text in DD-MM-YYYY HH24:MI form, or TO_DATE raises an
      // error; start_of_day_time is today truncated to midnight. This insert follows the branch
      // because it needs l_new_spd_instance from either path.
      query.AppendLine("VALUES(l_new_sd_instance, l_new_spd_instance, processName, 3, time_freq_in_seconds, 0, enableParam, 'RT', 'RT', SYSDATE, SYSDATE, SYSDATE, trunc(SYSDATE, 'DD'), TO_DATE(startTime, 'DD-MM-YYYY HH24:mi'), TO_DATE(stopTime, 'DD-MM-YYYY HH24:mi')); ");

      // Day rows use parameter type 1 with the day number as the value, Monday 1 through Sunday 7,
      // and are inserted only when the flag is 0. Example: flags 0,0,0,0,0,1,1 for Monday to
      // Sunday insert values 1 to 5.
      query.AppendLine("IF isOnMonday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(l_new_sd_instance, 1, 1); END IF;");

      query.AppendLine("IF isOnTuesday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(l_new_sd_instance, 1, 2); END IF;");

      query.AppendLine("IF isOnWednesday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(l_new_sd_instance, 1, 3); END IF;");

      query.AppendLine("IF isOnThursday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(l_new_sd_instance, 1, 4); END IF;");

      query.AppendLine("IF isOnFriday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(l_new_sd_instance, 1, 5); END IF;");

      query.AppendLine("IF isOnSaturday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(l_new_sd_instance, 1, 6); END IF;");

      query.AppendLine("IF isOnSunday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(l_new_sd_instance, 1, 7); END IF;");

      // allowConcurrentRuns works the other way round: a value of 1 inserts a type-8 row with
      // value 1, and any other value inserts nothing.
      query.AppendLine("IF allowConcurrentRuns = 1 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(l_new_sd_instance, 8, 1); END IF;");

      // Inside the dynamic statement, :1 to :3 are new placeholders bound by USING to the new
      // schedule instance, the composed run-parameter text and user; they are not the outer binds
      // with the same numbers.
      query.AppendLine("IF (tableCounter > 0) THEN EXECUTE IMMEDIATE 'INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_RUNPARAMS (SD_INSTANCE, RUN_PARAMETERS, UPDATE_USER, UPDATE_DATE) VALUES (:1, :2, :3, SYSDATE)' USING l_new_sd_instance, '1176~welrilor_autotest_workflow~1166~' || processName || '.profile', user; END IF;");

      query.AppendLine("END;");

      return GetBindEventTemplate(query.ToString(), mssqlQuery, SubMsgTypeEnum.CREATE_SCHEDULE_USING_AC, MsgTypeEnum.REGRESSION_TOOL, inputParameters);
    }
    #endregion

    #region InseringPACEEventAndScheduleProcessNotUsingACBindEvent
    private static string InseringPACEEventAndScheduleProcessNotUsingACBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Builds a PL/SQL block that creates one SCHEDULE_DEF row with a newly allocated instance.
      // freq_type takes runContinuously and enable takes enableParam as given. sched_user_data is
      // daysParams followed by APP= and the APP_ID of the stream titled :4; for example,
      // daysParams D; with APP_ID 7 gives D;APP=7. If no stream matches, Oracle's concatenation
      // drops the null and the text ends in APP=.
      var query = new StringBuilder();
      query.AppendLine("DECLARE");
      query.AppendLine("l_new_sd_instance int;");
      query.AppendLine("processName VARCHAR(200) := :1;");
      query.AppendLine("stream_spd_instance int := :2;");
      query.AppendLine("stream_id VARCHAR(200) := :3;");
      query.AppendLine("stream_spd_instanceKey VARCHAR(200) := :4;");
      query.AppendLine("time_freq_in_seconds INT := :5;");
      query.AppendLine("stopTime VARCHAR(200) := :6;");
      query.AppendLine("startTime VARCHAR(200) := :7;");
      query.AppendLine("runContinuously VARCHAR(10) := :8;");
      query.AppendLine("enableParam VARCHAR(10) := :9;");
      query.AppendLine("user VARCHAR(100) := :10;");
      query.AppendLine("daysParams VARCHAR(200) := :11;");

      query.AppendLine("BEGIN");
      // The allocated instance becomes the key of the new row. The event instance is looked up by
      // PROCESS_DESC MESSAGE_STREAM, and the times use the same DD-MM-YYYY HH24:MI format as the
      // AC variant.
      query.AppendLine("PACE_MASTERDBO.GETUPLDNEXTINSTANCE('PACE_MASTERDBO.SCHEDULE_DEF','ZZZ',1,l_new_sd_instance); ");
      query.AppendLine("INSERT INTO PACE_MASTERDBO.SCHEDULE_DEF(instance, event_inst, custom_proc_name, start_time, stop_time, freq_type, time_freq, start_of_day_time, enable, user_data, upd_user, sched_user_data, create_date, update_date)");
      query.AppendLine("VALUES(l_new_sd_instance, (select e.INSTANCE from PACE_MASTERDBO.events e where e.PROCESS_DESC = 'MESSAGE_STREAM'), processName, TO_DATE(startTime, 'DD-MM-YYYY HH24:mi'), TO_DATE(stopTime, 'DD-MM-YYYY HH24:mi') , runContinuously, time_freq_in_seconds, trunc(SYSDATE, 'DD'), enableParam, 'STREAM_ID=' || stream_id || ',PROF=1176~welrilor_autotest_workflow~1166~' || processName || '.profile', user, daysParams || 'APP=' || (select APP_ID from MSGCENTER_DBO.MSG_STREAMS where MSG_STREAM_TITLE = stream_spd_instanceKey), SYSDATE, SYSDATE);");
      query.AppendLine("END;");
      return GetBindEventTemplate(query.ToString(), mssqlQuery, SubMsgTypeEnum.CREATE_SCHEDULE_NOT_USING_AC, MsgTypeEnum.REGRESSION_TOOL, inputParameters);
    }
    #endregion

    #region UpdateScheduleUsingACBindEvent
    private static string UpdateScheduleUsingACBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Builds a PL/SQL block that updates schedule :3. When the run-parameters table exists, it
      // updates that schedule's run-parameter row; otherwise it finds the schedule's process
      // definition and rewrites its name, description and user data. On both paths it then updates
      // the EGL_SCHED_DEF row and rebuilds its type 1 and type 8 parameter rows from the flags.
      var query = new StringBuilder();
      query.AppendLine("DECLARE");
      query.AppendLine("l_new_spd_instance int;");
      query.AppendLine("tableCounter int;");
      query.AppendLine("user VARCHAR(100) := :1;");
      query.AppendLine("scheduleName VARCHAR(100) := :2;");
      query.AppendLine("scheduleInstance int := :3;");
      query.AppendLine("stream_id VARCHAR(100) := :4;");
      query.AppendLine("startTime VARCHAR(100) := :5;");
      query.AppendLine("stopTime VARCHAR(100) := :6;");
      query.AppendLine("enableParam INT := :7;");
      query.AppendLine("time_freq_in_seconds INT := :8;");
      query.AppendLine("isOnMonday NUMBER := :9;");
      query.AppendLine("isOnTuesday NUMBER := :10;");
      query.AppendLine("isOnWednesday NUMBER := :11;");
      query.AppendLine("isOnThursday NUMBER := :12;");
      query.AppendLine("isOnFriday NUMBER := :13;");
      query.AppendLine("isOnSaturday NUMBER := :14;");
      query.AppendLine("isOnSunday NUMBER := :15;");
      query.AppendLine("allowConcurrentRuns NUMBER := :16;");

      query.AppendLine("BEGIN");
      query.AppendLine("SELECT count(*) INTO tableCounter FROM dba_tables WHERE TABLE_NAME = 'EGL_SCHED_DEF_RUNPARAMS'; ");
      // Dynamic SQL, so the block compiles without the run-parameters table. Its :1 to :3 are
      // bound by USING and are unrelated to the outer :1 to :3.
      query.AppendLine("IF (tableCounter > 0) THEN EXECUTE IMMEDIATE 'UPDATE PACE_MASTERDBO.EGL_SCHED_DEF_RUNPARAMS runparams SET runparams.UPDATE_USER = :1, runparams.RUN_PARAMETERS = :2 WHERE runparams.SD_INSTANCE = :3' USING user, '1176~welrilor_autotest_workflow~1166~' || scheduleName || '.profile', scheduleInstance;");



      query.AppendLine("ELSE");
      // MAX makes this SELECT INTO return a row even when no process definition matches.
      // l_new_spd_instance is then null, so the next update changes nothing instead of raising
      // NO_DATA_FOUND.
      query.AppendLine("SELECT MAX(espd.INSTANCE) INTO l_new_spd_instance FROM PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF espd, PACE_MASTERDBO.EGL_SCHED_DEF def where def.SPD_INSTANCE = espd.INSTANCE and def.INSTANCE =scheduleInstance;");
      query.AppendLine("UPDATE PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF espd SET espd.update_source = user, espd.PROCESS_NAME = scheduleName, espd.DESCRIPTION = 'RT generated PACE event for ' || scheduleName || ' schedule', espd.USER_DATA = 'STREAM_ID=' || stream_id || ',PROF=1176~welrilor_autotest_workflow~1166~' || scheduleName || '.profile' WHERE espd.instance = l_new_spd_instance; ");

      query.AppendLine("END IF;");

      query.AppendLine("UPDATE PACE_MASTERDBO.EGL_SCHED_DEF def SET def.update_source = user, def.START_TIME = TO_DATE(startTime, 'DD-MM-YYYY HH24:mi'), def.STOP_TIME = TO_DATE(stopTime, 'DD-MM-YYYY HH24:mi'), def.ENABLE = enableParam, def.TIME_FREQ = time_freq_in_seconds, def.SCHEDULE_COMMENTS = scheduleName WHERE def.INSTANCE = scheduleInstance;");

      // Existing day and concurrency rows are deleted first and then re-inserted from the flags
      // below, so the result reflects only this call's values, and repeating the call with the
      // same flags leaves the same rows.
      query.AppendLine("DELETE FROM PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS where PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS.SD_INSTANCE = scheduleInstance and (PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS.PARAMETER_TYPE = 1 or PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS.PARAMETER_TYPE = 8); ");

      // Same flag rule as at creation: a flag of 0 adds the day row (type 1, Monday 1 to Sunday
      // 7), here keyed by the existing scheduleInstance.
      query.AppendLine("IF isOnMonday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(scheduleInstance, 1, 1); END IF;");

      query.AppendLine("IF isOnTuesday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(scheduleInstance, 1, 2); END IF;");

      query.AppendLine("IF isOnWednesday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(scheduleInstance, 1, 3); END IF;");

      query.AppendLine("IF isOnThursday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(scheduleInstance, 1, 4); END IF;");

      query.AppendLine("IF isOnFriday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(scheduleInstance, 1, 5); END IF;");

      query.AppendLine("IF isOnSaturday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(scheduleInstance, 1, 6); END IF;");

      query.AppendLine("IF isOnSunday = 0 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(scheduleInstance, 1, 7); END IF;");

      // A value of 1 restores the type-8 row removed by the delete above; any other value leaves
      // the schedule without it.
      query.AppendLine("IF allowConcurrentRuns = 1 THEN INSERT INTO PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(scheduleInstance, 8, 1); END IF;");

      query.AppendLine("END;");


      return GetBindEventTemplate(query.ToString(), mssqlQuery, SubMsgTypeEnum.UPDATE_SCHEDULE_USING_AC, MsgTypeEnum.REGRESSION_TOOL, inputParameters);
    }
    #endregion

    #region UpdateScheduleNotUsingACBindEvent
    private static string UpdateScheduleNotUsingACBindEvent(IEnumerable<SQLBindInputParameter> inputParameters, string mssqlQuery)
    {
      // Builds a PL/SQL block that rewrites the SCHEDULE_DEF row whose INSTANCE is :3 in one
      // UPDATE. It sets times, enable flag, frequency, name and user data, freq_type from
      // runContinuously, and sched_user_data from daysParams plus the APP_ID of the stream titled
      // :1. An id with no matching row updates nothing and raises no error.
      var query = new StringBuilder();
      query.AppendLine("DECLARE");
      query.AppendLine("l_new_spd_instance INT;");
      query.AppendLine("stream_name VARCHAR(100) := :1;");
      query.AppendLine("scheduleName VARCHAR(100) := :2;");
      query.AppendLine("scheduleInstance int := :3;");
      query.AppendLine("stream_id VARCHAR(100) := :4;");
      query.AppendLine("startTime VARCHAR(100) := :5;");
      query.AppendLine("stopTime VARCHAR(100) := :6;");
      query.AppendLine("enableParam VARCHAR(10) := :7;");
      query.AppendLine("time_freq_in_seconds INT := :8;");
      query.AppendLine("runContinuously VARCHAR(10) := :9;");
      query.AppendLine("user VARCHAR(100) := :10;");
      query.AppendLine("daysParams VARCHAR(100) := :11;");
      query.AppendLine("BEGIN");
      query.AppendLine("SELECT MAX(def.INSTANCE) into l_new_spd_instance FROM PACE_MASTERDBO.SCHEDULE_DEF def where def.INSTANCE = scheduleInstance;");
      query.AppendLine("UPDATE PACE_MASTERDBO.SCHEDULE_DEF def SET def.upd_user = user, def.START_TIME = TO_DATE(startTime,'DD-MM-YYYY HH24:mi'), def.STOP_TIME = TO_DATE(stopTime,'DD-MM-YYYY HH24:mi'), def.ENABLE = enableParam, def.TIME_FREQ = time_freq_in_seconds, def.custom_proc_name = scheduleName, def.USER_DATA = 'STREAM_ID=' || stream_id || ',PROF=1176~welrilor_autotest_workflow~1166~' || scheduleName || '.profile', def.freq_type = runContinuously, def.sched_user_data= daysParams || 'APP=' || (select APP_ID from MSGCENTER_DBO.MSG_STREAMS where MSG_STREAM_TITLE = stream_name) where def.INSTANCE = scheduleInstance;");

      query.AppendLine("END;");


      return GetBindEventTemplate(query.ToString(), mssqlQuery, SubMsgTypeEnum.UPDATE_SCHEDULE_NOT_USING_AC, MsgTypeEnum.REGRESSION_TOOL, inputParameters);
    }
    #endregion
    #region GetStreamNamesBindEvent

    static string GetStreamNamesBindEvent()
    {
      // Distinct titles of streams whose Stream_Direction is 'O', sorted by title, with fixed SQL
      // for both drivers.
      return GetBindEventTemplate(
        "SELECT DISTINCT msg_stream_title FROM MSGCENTER_DBO.MSG_STREAMS WHERE Stream_Direction = 'O' ORDER BY msg_stream_title",
        "SELECT DISTINCT msg_stream_title FROM MSGCENTER.DBO.MSG_STREAMS WHERE Stream_Direction = 'O' ORDER BY msg_stream_title",
  SubMsgTypeEnum.GET_STREAM_NAMES);
    }
    #endregion

    #region GetCMStreamNames

    static string GetCMStreamNamesBindEvent()
    {
      // Distinct titles of streams whose Stream_Direction is 'I' and DELIVERY_FORMAT is 'XML',
      // sorted by title, with fixed SQL for both drivers and no parameters.
      return GetBindEventTemplate(
        "SELECT DISTINCT msg_stream_title FROM MSGCENTER_DBO.MSG_STREAMS WHERE Stream_Direction = 'I' AND DELIVERY_FORMAT = 'XML' ORDER BY msg_stream_title",
        "SELECT DISTINCT msg_stream_title FROM MSGCENTER.DBO.MSG_STREAMS WHERE Stream_Direction = 'I' AND DELIVERY_FORMAT = 'XML' ORDER BY msg_stream_title",
SubMsgTypeEnum.GET_CM_STREAM_NAMES);
    }
    #endregion
  }
  #region enums

  /// <summary>
  /// Result event format
  /// </summary>
  public enum BindResultFormat
  {
    /// <summary>
    /// GenerateEventRequest writes the member name into RESULTFORMAT, so renaming a member changes
    /// the request text. This first member is the default for both send methods.
    /// </summary>
    EAGLEDBML,
    TABLE,
    CUSTOMXML,
    NAME_VALUE
  }

  #endregion
}
