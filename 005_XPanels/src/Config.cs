using System;
using SolmeNex.Core;
using System.Linq;

namespace XPanels
{
    public static class Config
    {
        public static readonly String XPANELS_SERVER_URL = "https://www.panels-server.example";
        public static readonly String XPANELS_WEB_RP = "/web_rp/PanelProcessor/";
        /// <summary>
        /// Path to EIS profiles.
        /// </summary>
        public static readonly String LOCAL_PATH_TO_PROFILE = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\eis\\profiles\\extracts\\";
        /// <summary>
        /// Path to local machine with xpanels.exe.
        /// </summary>
        public static readonly String LOCAL_PATH_TO_XPANELS = System.IO.Path.Combine(Environment.CurrentDirectory, "Tools\\xpanels.exe");
        /// <summary>
        /// Resolved against the current directory when the class is first touched, so a later
        /// directory change does not move these paths.
        /// </summary>
        public static readonly String LOCAL_PATH_TO_SCHEMAS = System.IO.Path.Combine(Environment.CurrentDirectory, "Tools\\schemas");
        /// <summary>
        /// Condition for EIS functionality.
        /// </summary>
        public static String EXTENSION_FILENAME
        {
            get
            {
                // Builds older than schema version 1.24 need the extension file addressed one
                // level up in the sibling schema folder; from 1.24 on the bare file name is used.
                if (ZenraRel.xpanels_schema_version < 1.24)
                {
                    return "../schema/welrilor-custom-2-0.xsd";
                }
                else
                {
                    return "welrilor-custom-2-0.xsd";
                }
            }
        }
        /// <summary>
        /// File name of the pre 2-0 extension schema, kept next to the 2-0 name above.
        /// </summary>
        public static readonly String OLD_EXTENSION_FILENAME = "welrilor-custom.xsd";
        /// <summary>
        /// Versioning of Xpanels
        /// 1.0 - Versioning not supported
        /// 1.1 - 2-0 extension.xsl version attribute is not declared
        ///       and warehouse_extensions.xsl file should be used instead
        /// 1.2 - 2-0 version attribute from extension.xsl proper used
        ///       to determine all other files (schemas, warehouse_extensions.xsl, path_to_box_ext)
        /// </summary>
        public static readonly String PATH_TO_EXT_FILE_1_2 = "welrilor/schema/welrilor-custom-2-0.xsd";
        /// <summary>
        /// The 1.2 and 1.1 constants differ in folder as well as file name, so the one to use
        /// depends on the detected version.
        /// </summary>
        public static readonly String PATH_TO_EXT_BASE_FILE_1_2 = "welrilor/schema/welrilor-extension-2-0.xsd";
        public static readonly String PATH_TO_EXT_BASE_FILE_1_1 = "welrilor/extension/welrilor-ext-2-0.xsd";
        public static readonly String PATH_TO_MAIN_FILE = "welrilor/schema/welrilor-main-2-0.xsd";
        public static readonly String PATH_TO_MAIN_XSL_FILE = "welrilor/extension/warehouse_extensions.xsl";
        /// <summary>
        /// Folder prefixes end with a slash so a file name can be appended directly.
        /// </summary>
        public static readonly String PATH_TO_BOX_EXT = "welrilor/extension/";
        public static readonly String PATH_TO_INCLUDE = "customer/extensions/";
        /// <summary>
        /// Relative to the server root, like the other welrilor paths.
        /// </summary>
        public static readonly String PATH_TO_XPANEL_FOLDER = "msgcenter/eis/xpanels/";
    }
}
