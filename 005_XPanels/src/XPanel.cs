/*
 * Removes a panel extension from the stored files. DeleteExtention collects the file names
 * involved and reads them in one ReadByList call. It then edits their text in memory through
 * deleteExtensionFromXSD and, for warehouse groups, DeleteExtensionWarehousepart. Finally it saves
 * the changed files and deletes the extension's own file and any .ext file left empty. The helpers
 * share only the lists passed to them by reference, so reading must come before them and saving
 * after. Other members fetch extension content from the WelriLor service, build extension files
 * from a grid, refill the panel's extension list, and wrap XSL fragments in a stylesheet root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Threading.Tasks;

using SolmeNex.Core;
using SolmeNex.DataExchange;
using XPanels.Controls.Export_And_Import.Extensions;
using XSpreadSheet.Tests;

namespace XPanels
{
	public partial class XPanel : UserControl, IWindowCanPopupGlobalChildWindow
	{

		#region extensions

		/// <summary>
		/// Edits the two warehouse XSL files found in files and adds changed copies to
		/// files2modify; it returns true in every case. In warehouse_extensions.xsl it drops the
		/// panel's entry under the first CUSTOM_EXT template and the first root element matching
		/// panelName. In the panel's own file it drops every root element matching extensionName +
		/// "Ext".
		/// </summary>
		private static bool DeleteExtensionWarehousepart(string panelName, string extensionName, string baseGroupName, string basePanelName, List<FileManager.FileInfo> files, ref List<FileManager.FileInfo> files2modify, ref List<FileManager.FileInfo> files2delete)
		{

			FileManager hm = new FileManager() { CustomErrorPopupOwner = Utils.SubActiveWindow };
			List<string> extensionIncludesList = new List<string>();

			string baseFileName = PATH_TO_PANEL_SAVE_WAREHOUSE + "warehouse_extensions.xsl";
			// Example: panelName "OrderPanel" gives "orderPanel.xsl", with only the first letter
			// lowered.
			string fileName = panelName[0].ToString().ToLower() + panelName.Substring(1) + ".xsl";
			string templateName = basePanelName + "_EXT";
			bool some;

			// SingleOrDefault throws if the list holds the same name twice; the file is edited
			// only when FileInfoCheck returns 0.
			FileManager.FileInfo f = files.SingleOrDefault(x => x.FileName == baseFileName);
			if (FileManager.FileInfoCheck(f) == 0)
			{
				some = false;
				string res = f.FileData;
				if (!string.IsNullOrEmpty(res) && !string.IsNullOrEmpty(basePanelName))
				{
					XDocument myDoc = null;
					try
					{
						XNamespace xsl = "http://www.w3.org/1999/XSL/Transform";
						myDoc = XDocument.Parse(res);
						XNamespace Xns1 = "http://www.w3.org/1999/XSL/Transform";
						res = null;

						List<XElement> tpls = myDoc.Root.Elements().Where(x => (string)x.Attribute("mode") == "CUSTOM_EXT").ToList();

						XElement tplsItem = null;
						if (tpls.Count > 0)
						{

							tplsItem = tpls[0];

							// The select value is an XSL string literal, so the name is compared
							// in single quotes: basePanelName "Order" matches
							// select="'Order_EXT'".
							List<XElement> tpls2 = tpls[0].Elements().Where(x => (string)x.Attribute("select") == "'" + templateName + "'").ToList();
							if (tpls2.Count > 0)
							{
								tpls2[0].Remove();
								some = true;
							}
						}

						tpls = myDoc.Root.Elements().Where(x => (string)x.Attribute("match") == panelName).ToList();
						if (tpls.Count > 0)
						{
							tpls[0].Remove();
							some = true;
						}
						res = myDoc.ToString();
					}
					catch { }

					// The file is queued only when something was removed, so unchanged files are
					// not rewritten.
					if (some)
					{
						files2modify.Add(new FileManager.FileInfo
						{
							FileFolder = "EXPR#GetDirRoot()+'dynamic/'",
							FileName = baseFileName,
							FileData = res
						});
					}
				}
			}


			// some is reset so that saving the second file does not depend on changes made to the
			// first.
			some = false;
			f = files.SingleOrDefault(x => x.FileName == PATH_TO_PANEL_SAVE_WAREHOUSE + fileName);
			if (FileManager.FileInfoCheck(f) == 0)
			{

				string res = f.FileData;
				if (!string.IsNullOrEmpty(res) && !string.IsNullOrEmpty(extensionName))
				{
					string resWIt = "";
					XDocument myDoc = null;
					try
					{
						XNamespace xsl = "http://www.w3.org/1999/XSL/Transform";
						myDoc = XDocument.Parse(res);

						// The whole attribute is compared: extension "Discount" matches
						// match="DiscountExt" only.
						if (myDoc.Root.Elements().Where(x => (string)x.Attribute("match") == extensionName + "Ext").Count() > 0)
						{
							myDoc.Root.Elements().Where(x => (string)x.Attribute("match") == extensionName + "Ext").Remove();
							some = true;
						}
						resWIt = myDoc.ToString();
					}
					catch { }
					if (some)
					{
						files2modify.Add(new FileManager.FileInfo
						{
							FileFolder = "EXPR#GetDirRoot()+'dynamic/'",
							FileName = PATH_TO_PANEL_SAVE_WAREHOUSE + fileName,
							FileData = resWIt
						});
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns false on empty names, or after reporting a failed read, save or delete. Nothing
		/// is written until all edits are made in memory; deletions follow the save.
		/// </summary>
		public static bool DeleteExtention(string panelName, string extensionName, string categoryName, string basePanelName, string baseGroupName)
		{
			if (string.IsNullOrEmpty(panelName) || string.IsNullOrEmpty(extensionName)) return false;

			List<FileManager.FileInfo> filesToRead = new List<FileManager.FileInfo>();
			List<FileManager.FileInfo> filesToSave = new List<FileManager.FileInfo>();
			List<FileManager.FileInfo> filesToDelete = new List<FileManager.FileInfo>();

			// удаляем файл расширения
			string fileName = panelName + "__" + extensionName + ".xsd";
			if (!string.IsNullOrEmpty(categoryName))
			{
				// Example: category "Stock", panel "Item", extension "Color" gives
				// "Stock_Item__Color.xsd"; without a category it is "Item__Color.xsd".
				fileName = categoryName + "_" + panelName + "__" + extensionName + ".xsd";
			}
			filesToDelete.Add(new FileManager.FileInfo { FileName = PATH_TO_EXT_SAVE + fileName });
			filesToRead.Add(new FileManager.FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = PATH_TO_EXT_FILE_1_2 });

			// The same isWarehouseProcessing test decides later whether
			// DeleteExtensionWarehousepart runs, so the files it looks up are read only in that
			// case.
			if (isWarehouseProcessing(baseGroupName))
			{
				string baseFileName = PATH_TO_PANEL_SAVE_WAREHOUSE + "warehouse_extensions.xsl";
				string fileName1 = panelName[0].ToString().ToLower() + panelName.Substring(1) + ".xsl";
				string templateName = basePanelName + "_EXT";
				filesToRead.Add(new FileManager.FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = baseFileName });
				filesToRead.Add(new FileManager.FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = PATH_TO_PANEL_SAVE_WAREHOUSE + fileName1 });
			}

			if (string.IsNullOrEmpty(panelName) || string.IsNullOrEmpty(extensionName)) return false;
			string fileNameExt = panelName[0].ToString().ToLower() + panelName.Substring(1) + ".ext";

			filesToRead.Add(new FileManager.FileInfo { FileName = PATH_TO_BOX_EXT + fileNameExt });
			FileManager f = new FileManager() { CustomErrorPopupOwner = Utils.SubActiveWindow };
			try
			{
				// The returned list replaces the requested one, and the lookups by FileName below
				// use the data it carries.
				filesToRead = f.ReadByList(filesToRead);
			}
			catch (Exception ex)
			{
				Utils.ReportException(ex, Utils.SubActiveWindow);
				return false;
			}
			// Both helpers only add entries to filesToSave; no file has been changed yet at this
			// point.
			deleteExtensionFromXSD(panelName, extensionName, baseGroupName, basePanelName, filesToRead, ref filesToSave);
			if (isWarehouseProcessing(baseGroupName))
			{
				DeleteExtensionWarehousepart(panelName, extensionName, baseGroupName, basePanelName, filesToRead, ref filesToSave, ref filesToDelete);
			}

			// Read file Ext file with liternal extensions
			try
			{
				if (string.IsNullOrEmpty(panelName) || string.IsNullOrEmpty(extensionName)) return false;
				fileNameExt = panelName[0].ToString().ToLower() + panelName.Substring(1) + ".ext";

				if (!string.IsNullOrEmpty(categoryName))
				{
					// With a category, the .ext file named after the extension itself is deleted
					// too.
					filesToDelete.Add(new FileManager.FileInfo { FileName = PATH_TO_BOX_EXT + extensionName + ".ext" });
				}

				// Each .ext line has the form "key|rest". A line is dropped when its key, the text
				// before the first '|', equals extensionName + "Ext"; blank lines and lines
				// without '|' are also dropped. For "Color", "ColorExt|a" goes and "SizeExt|b"
				// stays.
				FileManager.FileInfo ext = filesToRead.SingleOrDefault(x => x.FileName == PATH_TO_BOX_EXT + fileNameExt);
				if (FileManager.FileInfoCheck(ext) == 0 && !string.IsNullOrEmpty(ext.FileData))
				{
					string extFileData = ext.FileData;
					if (string.IsNullOrEmpty(extFileData) || string.IsNullOrEmpty(extensionName)) return true;
					// Both "\r\n" and "\n" are separators; each kept line is written back with
					// Environment.NewLine added.
					string[] lines = extFileData.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
					string newExtFileData = "";
					for (int i = 0; i < lines.Length; i++)
					{
						if (string.IsNullOrEmpty(lines[i])) continue;
						if (lines[i].IndexOf('|') == -1)
						{
							continue;
						}
						string key = lines[i].Substring(0, lines[i].IndexOf('|'));

						if ((extensionName + "Ext") != key)
						{
							newExtFileData = newExtFileData + lines[i] + Environment.NewLine;
						}
					}
					// When no line remains, the file is deleted rather than saved empty.
					if (string.IsNullOrEmpty(newExtFileData))
					{
						filesToDelete.Add(new FileManager.FileInfo { FileName = PATH_TO_BOX_EXT + fileNameExt });
					}
					else
					{
						filesToSave.Add(new FileManager.FileInfo { FileData = newExtFileData, FileName = PATH_TO_BOX_EXT + fileNameExt });
					}
				}

			}
			catch { }

			if (filesToSave.Count > 0)
			{
				try
				{
					// All changed files go in one SaveByList call; if it fails, the failure is
					// reported and no deletion is attempted.
					filesToRead = f.SaveByList(filesToSave);
				}
				catch (Exception ex)
				{
					Utils.ReportException(ex, Utils.SubActiveWindow);
					return false;
				}
			}

			if (filesToDelete.Count > 0)
			{
				// Files are deleted one at a time. The first failure is reported and returns
				// false; earlier deletions stay done and later ones are not tried.
				foreach (FileManager.FileInfo del in filesToDelete)
				{
					try
					{
						f.DeleteFile(del);
					}
					catch (Exception ex)
					{
						Utils.ReportException(ex, Utils.SubActiveWindow);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// The files of an extension made in a canvas grid: its rows from the fourth up to
		/// "[New item]" hold the field name (column 0), type (4) and description (5), and each field
		/// maps to the column of that name in tableName.
		/// </summary>
		public static List<FileManager.FileInfo> GetExtensionFiles(string recordName, string extName, string messageName, string tableName, List<List<DataCell>> content)
		{
			// The first row holds the extension name at depth 1, marked complex, padded to four
			// cells. Each field row holds the name at depth 2 with its type in Tag, which defaults
			// to "string", then the table.column path twice, then the description.
			var rows = new List<List<DataCell>> { new List<DataCell> { new DataCell { Text = extName, Deep = 1, IsComplex = true }, new DataCell(), new DataCell(), new DataCell() } };
			// Skip(3) passes over the first three rows, and TakeWhile stops at "[New item]", so
			// rows after it are ignored. Example: tableName "ORDERS" and field "Qty" give
			// "ORDERS.Qty".
			foreach (List<DataCell> row in content.Skip(3).TakeWhile(r => r[0].Text != "[New item]"))
			{
				string db = tableName + "." + row[0].Text;
				rows.Add(new List<DataCell> { new DataCell { Text = row[0].Text, Deep = 2, Tag = string.IsNullOrEmpty(row[4].Text) ? "string" : row[4].Text }, new DataCell { Text = db }, new DataCell { Text = db }, new DataCell { Text = row[5].Text } });
			}
			return ExportAndImportWindow.BuildSaveFile(recordName, extName, messageName, rows);
		}

        #endregion

        /// <summary>
        /// Deletes "&lt;name lowercased&gt;_config.inc" from the include folder, but only when
        /// GetListFiles returns a non-empty reply for that path. Any error is ignored.
        /// </summary>
        public void DeleteIncludeConfig()
        {
            try
            {
                string fileName = name.ToLower() + "_config.inc";
                FileManager f = new FileManager() { CustomErrorPopupOwner = Utils.SubActiveWindow };
                if (!string.IsNullOrEmpty(f.GetListFiles(PATH_TO_INCLUDE + fileName))) f.DeleteFile(PATH_TO_INCLUDE + fileName);
            }
            catch { };
        }

        /// <summary>
        /// Capitalises the first letter and requests the type extName + "CustomExtension", so
        /// "discount" asks for "DiscountCustomExtension". On success it returns the message. On a
        /// negative answer, or a message containing an XRWError description, it returns "[ERROR]: "
        /// with the request, followed by the message. On an exception it returns "[ERROR]: " with
        /// the exception text.
        /// </summary>
        public static string GetExtensionContent(string extName)
        {
            string reply = "";
            extName = extName[0].ToString().ToUpper() + extName.Substring(1);
            string wsReq = "&schema=WelriLor-2-0&mode=editor&gettype=http://www.elderen.com/2011/WelriLor-2-0:" + extName + "CustomExtension";
            Task<WSWelriLorAnsw> f;
            try
            {
                f = WSWelriLor.WSWelriLorRequest(wsReq, true);
                // Reading Result blocks until the request ends, and a failed task surfaces here as
                // an exception caught below.
                if (f.Result.isNegative || f.Result.message.Contains("<XRWError description"))
                {
                    reply = reply + "[ERROR]: " + wsReq + Environment.NewLine;
                    reply = reply + f.Result.message + Environment.NewLine;
                }
                else reply = f.Result.message;
            }
            catch (Exception ex)
            {
                reply = "[ERROR]: " + ex.Message;
            }
            return reply;
        }

		/// <summary>
		/// With a category, the bare capitalised name is requested; without one, the name +
		/// "CustomExtension". The result is the reply's FileData, or null on any exception,
		/// including an empty extensionName.
		/// </summary>
		public string OpenExtentionByName(string extensionName)
		{
			try
			{
				FileManager f = new FileManager() { CustomErrorPopupOwner = Utils.SubActiveWindow };
				string extName = extensionName[0].ToString().ToUpper() + extensionName.Substring(1);
				string categoryName = "";
				if (ParentControl.panelMenu != null && ! string.IsNullOrEmpty(ParentControl.panelMenu.categoryName)) categoryName = ParentControl.panelMenu.categoryName;
				if (!string.IsNullOrEmpty(categoryName))
				{
					return f.WelriLorRequest("&schema=WelriLor-2-0&mode=editor&gettype=http://www.elderen.com/2011/WelriLor-2-0:" + extName, true).FileData;
				}
				else
				{
					return f.WelriLorRequest("&schema=WelriLor-2-0&mode=editor&gettype=http://www.elderen.com/2011/WelriLor-2-0:" + extName + "CustomExtension", true).FileData;
				}
			}
			catch
			{
				return null;
			}
		}

        public bool RefreshAllExtensionsToThisPanel()
        {
            return FillAllExtensionsToThisPanel(true);
        }

		/// <summary>
		/// Returns false only when the panel has no name. The list is cleared first, then looked up
		/// by the category name when one is set and by the panel name otherwise; "Reference" is
		/// looked up as "ReferenceObject". force is passed through, and
		/// RefreshAllExtensionsToThisPanel sets it to true.
		/// </summary>
		public bool FillAllExtensionsToThisPanel(bool force = false)
		{
			if (string.IsNullOrEmpty(name)) return false;
			clearExtensionList();
			Dictionary<string, List<string>> r = GetAllExtensionsForAllPanels(force);

			string panelName = name;
			string categoryName = "";
			if (ParentControl.panelMenu != null && !string.IsNullOrEmpty(ParentControl.panelMenu.categoryName)) categoryName = ParentControl.panelMenu.categoryName;
			if (!string.IsNullOrEmpty(categoryName)) panelName = categoryName;
			if (panelName == "Reference")
			{
				panelName = "ReferenceObject";
			}
			if (r.ContainsKey(panelName))
			{
				_x_setExtensionList(r[panelName]);
			}
			else
			{
				// When the dictionary has no entry for the name, the panel is left with an empty
				// extension list.
				clearExtensionList();
			}

			return true;
		}
		/// <summary>
		/// fileData is inserted as raw text after the xsl:output element, so it must already be
		/// valid top-level XSL markup.
		/// </summary>
		public static string WrapFileDataForWareHouse(string fileData)
		{
			// The fragment is wrapped in an XSL stylesheet root that declares the xsl and welrilor
			// namespaces and keeps welrilor out of the output.
			return "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:welrilor=\"http://www.elderen.com/2011/WelriLor-2-0\" exclude-result-prefixes=\"welrilor\">\n<xsl:output indent=\"yes\" />" + fileData + "</xsl:stylesheet>";
		}
    }
}
