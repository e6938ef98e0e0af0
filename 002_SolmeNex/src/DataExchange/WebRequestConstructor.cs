/*
 * A factory of request parameter objects: each method builds and configures a RequestParams
 * subtype and returns it without sending it. Message-center, role and SQL requests use their own
 * parameter types, while file and folder operations use RequestParamsDirManager rooted at
 * EagleRoots.rtRoot. Only the append and save methods also fill PostStream with file content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SolmeNex.Core;

using Eagle.Core;
using Eagle.Core.Security;
using Eagle.Core.Communication;
using SolmeNex.DataExchange.MessageCenterControls;
using Eagle.Core.Umgr;
using static SolmeNex.DataExchange.MessageCenterControls.MessageCenterData;
using Eagle.Core.Utils;

namespace SolmeNex.DataExchange
{
    public static class WebRequestConstructor
    {
        /// <summary>
        /// Builds a getprocessinggroups request for the given user, with its tags sent in the POST
        /// body, compression asked for, and the response written to the log.
        /// </summary>
        public static RequestParams GetMessageCenterPermissionsRequest(String userName)
        {
            RequestParamsTPERequestEx authenticateIISRequestParams = new RequestParamsTPERequestEx(6000, 200, "getprocessinggroups");

            authenticateIISRequestParams.EncodeMethod = TPERequestEncodeMethod.PostBody;
            authenticateIISRequestParams.UseMfcISAPI = true;
            authenticateIISRequestParams.AddTagValue("username", userName);
            authenticateIISRequestParams.AddTagValue("Info", Eagle.Core.Umgr.UMConsts.xml_file_messagecentergroups);
            authenticateIISRequestParams.AddTagValue("compress", "1");
            authenticateIISRequestParams.WriteResponseToLog = true;

            return authenticateIISRequestParams;
        }

        /// <summary>
        /// Same shape as the permissions request but calls getcenterroles with user and centercode
        /// tags.
        /// </summary>
        public static RequestParams GetCenterRolesRequest(String userName, String centerCode)
        {
            RequestParamsTPERequestEx authenticateIISRequestParams = new RequestParamsTPERequestEx(4000, 200, "getcenterroles");

            authenticateIISRequestParams.EncodeMethod = TPERequestEncodeMethod.PostBody;
            authenticateIISRequestParams.UseMfcISAPI = true;
            authenticateIISRequestParams.AddTagValue("user", userName);
            authenticateIISRequestParams.AddTagValue("centercode", centerCode);
            authenticateIISRequestParams.AddTagValue("compress", "1");
            authenticateIISRequestParams.WriteResponseToLog = true;

            return authenticateIISRequestParams;
        }

        /// <summary>
        /// Wraps the statement in SQLRequestParams with UseCompression set; the result format
        /// defaults to TAGVALUE.
        /// </summary>
        public static RequestParams GetSQLRequest(String sql, SQLResultFormatType sQLResultFormatType = SQLResultFormatType.TAGVALUE)
        {
            SQLRequestParams requestParams = new SQLRequestParams(sql, sQLResultFormatType)
            {
                UseCompression = true
            };

            return requestParams;
        }

        /// <summary>
        /// Roles for center code IWS, built through GetCenterRolesRequest.
        /// </summary>
        public static RequestParams GetIWSRoles(String userName)
        {
            return WebRequestConstructor.GetCenterRolesRequest(userName, "IWS");
        }

        /// <summary>
        /// The POST body is set verbatim: a RereadParameters command followed by an XML REQUEST
        /// element with the same cmd.
        /// </summary>
        public static RequestParams GetReinitCacheRequest()
        {
            RequestParams reinitCacheParams = new RequestParamsMessageCenter(true);
            reinitCacheParams.PostBody = @"RereadParameters&<REQUEST cmd=""RereadParameters""/>";

            return reinitCacheParams;
        }

        /// <summary>
        /// Builds a TestStreamSource message-center request with one key for each
        /// MessageStreamProps member that has a value in stream.
        /// </summary>
        public static RequestParams GetTestStreamRequest(MessageCenterStreamInfo stream)
        {
            RequestParamsMessageCenter reinitCacheParams = new RequestParamsMessageCenter(true);
            reinitCacheParams.DBRequestCMD = "TestStreamSource";

            // Loops over every enum member; GetEnumValue gives the name used both to read the
            // value from the stream and as the request key.
            foreach (MessageStreamProps prop in Enum.GetValues(typeof(MessageStreamProps)))
            {
                String value = stream.GetStreamValue(prop.GetEnumValue());

                // A null or empty ID is sent as "0", so the key is always there. For example, ID
                // "" becomes "0", while ID "  " is not replaced and is then skipped by the next
                // check.
                if (prop == MessageStreamProps.ID && String.IsNullOrEmpty(value))
                {
                    value = "0";
                }

                // Null, empty and whitespace-only values are left out instead of being sent as
                // empty keys.
                if (!String.IsNullOrWhiteSpace(value))
                {
                    reinitCacheParams.SetKeyValue(prop.GetEnumValue(), value);
                }
            }

            return reinitCacheParams;
        }

        /// <summary>
        /// shortLoad picks the msg_streams_short source in place of msg_streams; the title is set
        /// as a key with its switch key set to EQUAL.
        /// </summary>
        public static RequestParams GetMessageCenterStreamInfo(String streamName, Boolean shortLoad)
        {
            RequestParamsMessageCenter reinitCacheParams = new RequestParamsMessageCenter(shortLoad ? "msg_streams_short" : "msg_streams", "rtr");

            reinitCacheParams.SetKeyValue("msg_stream_title", streamName);
            reinitCacheParams.SetKeyValue("msg_stream_title_switch", "EQUAL");
			
            return reinitCacheParams;
        }

        /// <summary>
        /// Opens one file under rtRoot; the list overload below passes the same flags and differs
        /// only in taking several names.
        /// </summary>
        public static RequestParams OpenFileRequest(String fileName, String fileFolder, Boolean binary = false)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.UseMfcISAPI = true;
            dirParams.OpenFile(EagleRoots.rtRoot, fileFolder, fileName, false, true, "xml", binary, true);

            return dirParams;
        }

        public static RequestParams OpenFilesRequest(IList<String> fileNames, String fileFolder, Boolean binary = false)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.UseMfcISAPI = true;
            dirParams.OpenFile(EagleRoots.rtRoot, fileFolder, fileNames, false, true, "xml", binary, true);

            return dirParams;
        }

        /// <summary>
        /// FileList here and FileListExt in ListFilesExRequest take the same arguments; only the
        /// listing call differs.
        /// </summary>
        public static RequestParams ListFilesRequest(String filesFolder)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.FileList(EagleRoots.rtRoot, filesFolder, false);

            return dirParams;
        }

        public static RequestParams ListFilesExRequest(String filesFolder)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.FileListExt(EagleRoots.rtRoot, filesFolder, false);

            return dirParams;
        }

        public static RequestParams FileExistsRequest(String fileName, String fileFolder)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.FileExists(EagleRoots.rtRoot, fileFolder, fileName, false);

            return dirParams;
        }

        public static RequestParams FolderExistsRequest(String fileFolder)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.DirExists(EagleRoots.rtRoot, fileFolder, false);

            return dirParams;
        }

        public static RequestParams FileRemoveRequest(String fileName, String fileFolder)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.DeleteFile(EagleRoots.rtRoot, fileFolder, fileName, "1", false);

            return dirParams;
        }

        public static RequestParams FolderRemoveRequest(String fileFolder)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.DeleteDir(EagleRoots.rtRoot, fileFolder, false);

            return dirParams;
        }

        public static RequestParams FileRenameRequest(String fileFolder, String oldFileName, String newFileName)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.RenameFile(EagleRoots.rtRoot, fileFolder, oldFileName, newFileName, false);

            return dirParams;
        }

        public static RequestParams FolderRenameRequest(String fileFolder, String oldFolderName, String newFolderName)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.RenameDir(EagleRoots.rtRoot, fileFolder, oldFolderName, newFolderName, false);

            return dirParams;
        }

        /// <summary>
        /// Source and destination both lie under rtRoot; only the folders differ.
        /// </summary>
        public static RequestParams FileMoveRequest(String sourceFolder, String destinationFolder, String fileNameToMove)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.MoveFile(EagleRoots.rtRoot, sourceFolder,
                EagleRoots.rtRoot, destinationFolder, fileNameToMove,
                "1", true, false);

            return dirParams;
        }

        public static RequestParams FolderMoveRequest(String sourceFolder, String destinationFolder)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.MoveDir(EagleRoots.rtRoot, EagleRoots.rtRoot, destinationFolder, sourceFolder, true, false);
            return dirParams;
        }

        public static RequestParams FileCopyRequest(String sourceFolder, String destinationFolder, String fileNameToCopy)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.CopyFile(EagleRoots.rtRoot, sourceFolder,
                EagleRoots.rtRoot, destinationFolder, sourceFolder, fileNameToCopy,
                true, false);

            return dirParams;
        }


        /// <summary>
        /// Content is written as UTF-8 into the request's PostStream after AppendFile has set up
        /// the request.
        /// </summary>
        public static RequestParams FileAppendRequest(String fileFolder, String fileName, String fileContent)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.AppendFile(EagleRoots.rtRoot, fileFolder, fileName, false);

            // The StreamWriter leaves PostStream open when disposed; the seek back to 0 happens before
            // the using block ends.
            using (StreamWriter sw = new StreamWriter(dirParams.PostStream, Encoding.UTF8, 1024, true))
            {
                sw.Write(fileContent);
                sw.Flush();
                // Rewinding puts the position back at the start so the stream is read from its
                // first byte.
                dirParams.PostStream.Seek(0, SeekOrigin.Begin);
            }

            return dirParams;
        }

        /// <summary>
        /// Encodes the content to UTF-8 bytes and writes them into PostStream after CreateFile has
        /// set up the request.
        /// </summary>
        public static RequestParams FileSaveRequest(String fileFolder, String fileName, String fileContent)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.CreateFile(EagleRoots.rtRoot, fileFolder, fileName, false);
            byte[] buffer = Encoding.UTF8.GetBytes(fileContent);

            dirParams.PostStream.Write(buffer, 0, buffer.Length);
            dirParams.PostStream.Flush();

            return dirParams;
        }

        /// <summary>
        /// Passes the parent path and the new folder's name to CreateDir under rtRoot.
        /// </summary>
        public static RequestParams CreateFolderRequest(String pathFolder, String folderNameToCreate)
        {
            RequestParamsDirManager dirParams = new RequestParamsDirManager();
            dirParams.CreateDir(EagleRoots.rtRoot, pathFolder, folderNameToCreate, false);

            return dirParams;
        }

        /// <summary>
        /// ModuleId = 3200, FuncId = 600
        /// </summary>
        /// <returns></returns>
        public static RequestParamsTPERequestEx GetXmlDbApiConfigurationParameters()
        {
            // Returned as the concrete RequestParamsTPERequestEx type so callers can go on
            // configuring it; only the ISAPI flag and the two IDs are set here.
            RequestParamsTPERequestEx dirParams = new RequestParamsTPERequestEx();
            dirParams.UseMfcISAPI = true;
            dirParams.ModuleID = 3200;
            dirParams.FuncID = 600;

            return dirParams;
        }
    }
}
