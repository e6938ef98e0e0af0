/*
 * Builds and checks the request strings that name the data types of the WelriLor-2-0 schema, and
 * keeps two static caches. GetRequestString turns a type name and a base category into a
 * WelriLorObjectReference that carries the root transaction, the substitution group and the
 * transform tag. The private per-category list methods call it once per type.
 * getWelriLorObjectsList picks a full or extract list and can sort it. getPanelList and
 * CheckWelriLorSelectedType turn those references into text through ToString, then hand out or
 * match that text. A JSON feed map is loaded on the first feed lookup, and GetWelriLorXRW caches
 * each response per URI until ClearWelriLorCache empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolmeNex.DataExchange;
using static SolmeNex.DataExchange.WelriLorManager;

namespace SolmeNex.DataExchange
{
	/// <summary>
	/// Only static members and nested types are declared here, so every caller shares the same feed
	/// map and response cache.
	/// </summary>
	public class WelriLorManager
	{
		/// <summary>
		/// Relative path handed unchanged to FileManager.ReadFile; it is read on each lookup until
		/// one load leaves feedMap non-null.
		/// </summary>
		const string EML_FEED_MAP_PATH = "../metadata/iws/welrilor_feed_map.json";
		/// <summary>
		/// Either condition alone is enough, and both are compared after lower-casing. For example,
		/// any object of type "WarehouseTransaction" qualifies, and so does an object named
		/// "IssuerOrganization" whatever its type. A null argument only disables its own half of
		/// the test.
		/// </summary>
		public static bool IsAutoConvertToXmldbapiAllowed(string objectName, string objectType)
        {
			return ((objectType != null && (objectType.ToLower() == "warehousetransaction")) ||
				(objectName != null && objectName.ToLower() == "issuerorganization"));
        }

		/// <summary>
		/// Decided by objectName alone; objectType is accepted but never read. Only
		/// "WarehouseOpenLot" and "WarehousePosition", in any letter case, return true, and a null
		/// name returns false.
		/// </summary>
		public static bool IsAutoConvertToXmldbapiDefault(string objectName, string objectType)
		{
			return ((objectName != null && ((objectName.ToLower() == "warehouseopenlot") ||
                (objectName.ToLower() == "warehouseposition"))));
        }

		/// <summary>
		/// One feed map entry. Any pattern whose property is missing from the JSON is left null.
		/// </summary>
		public struct Feed
        {
			public string Name;
			public string FilePattern;
			public string FilePatternXmldbapi;
			public string FilePatternCancel;
			public string FilePatternCancelXmldbapi;
        }
		/// <summary>
		/// Stays null until InitFeedMapInfo reaches its assignment. A null map makes both getters
		/// retry the load, and a non-null map, even a partly filled one, is never reloaded.
		/// </summary>
		private static Dictionary<string, Feed> feedMap = null;
		/// <summary>
		/// Builds feedMap from the JSON file, whose top level must be an object keyed by feed name.
		/// A negative read, or a failure before the dictionary is created, leaves feedMap null. An
		/// exception part way through the loop leaves the entries added so far in place. No error
		/// reaches the caller either way.
		/// </summary>
		private static void InitFeedMapInfo()
        {
			FileManager fileManager = new FileManager();
            try
            {
                FileManager.FileInfo fileInfo = fileManager.ReadFile(EML_FEED_MAP_PATH, FileManager.ProcessMode.AUTO);
                // Returning here keeps feedMap null, so the next GetFeedMapInfo or GetFeedMapInfos
                // call tries the read again.
                if (fileInfo.isNegative)
                {
                    return;
                }

				// The cast requires a JSON object at the top level; an array or a scalar throws
				// and is swallowed by the catch below.
				var settings = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(fileInfo.FileData);
				// The dictionary is assigned before it is filled, so a later exception inside the
				// loop leaves it non-null but incomplete.
				feedMap = new Dictionary<string, Feed>();

				foreach (var setting in settings)
                {
					// Each property value is indexed by name, so it must itself be a JSON object.
					// A missing property yields null through the null-conditional, and the field
					// is then null.
					var feed = new Feed() { Name = setting.Key,
						FilePattern = setting.Value["filePattern"]?.ToString(),
						FilePatternXmldbapi = setting.Value["filePatternXmldbapi"]?.ToString(),
						FilePatternCancel = setting.Value["filePatternCancel"]?.ToString(),
						FilePatternCancelXmldbapi = setting.Value["filePatternCancelXmldbapi"]?.ToString()
					};
					// The indexer is used instead of Add, so a repeated name replaces the earlier
					// entry rather than throwing.
					feedMap[feed.Name] = feed;
                }

				
			}
			catch (Exception)
			{
				//Do nothing
            }
        }
		/// <summary>
		/// Triggers the lazy load, then looks the name up with the dictionary's default
		/// case-sensitive comparer. It returns null both when the name is unknown and when the map
		/// could not be loaded, so callers cannot tell these cases apart.
		/// </summary>
		public static Feed? GetFeedMapInfo(string name)
		{
			if (feedMap == null)
            {
				InitFeedMapInfo();
            }

			if (feedMap != null && feedMap.ContainsKey(name))
            {
				return feedMap[name];
            }

			return null;
		}

		/// <summary>
		/// Returns a new list of the loaded feeds, in the dictionary's enumeration order. It
		/// returns null, not an empty list, when the map could not be loaded.
		/// </summary>
		public static List<Feed> GetFeedMapInfos()
		{
			if (feedMap == null)
			{
				InitFeedMapInfo();
			}
			return feedMap?.Values?.ToList();
		}
		/// <summary>
		/// The readonly modifier fixes only the reference; the list contents can still be changed
		/// by any caller. Both names also appear in the full and extract lists below.
		/// </summary>
		public static readonly List<string> ExtractOnly = new List<string>()
		{
			"CompositeEntityList",
			"Issuer"
		};
		/// <summary>
		/// Describes one selectable type. ToString, ElementURI and FullMessageURI each render it as
		/// a different request fragment from the same fields.
		/// </summary>
		public class WelriLorObjectReference
		{
			public string Type;
			public string RootType;
			public string SubstitutionGroup;
			public string SubstitutionElement;
			/// <summary>
			/// GetRequestString never sets this field, so every reference it builds uses this
			/// default.
			/// </summary>
			public string Schema = "WelriLor-2-0";
			/// <summary>
			/// Empty by default, so ToString adds nothing after the schema. The USER and
			/// CONTROLMESSAGES bases keep it empty.
			/// </summary>
			public string TagXSLT = "";

			/// <summary>
			/// Full request string, used as the identity of a type: CheckWelriLorSelectedType and
			/// getPanelList compare and hand out exactly this text, so any change to the format
			/// changes what those match. For "EntityList" under ENTITY the tail reads
			/// "EntityTransaction&amp;s_entityObject=entityList&amp;schema=WelriLor-2-0&amp;xslt=transform-entity-2.xsl".
			/// TagXSLT is appended as is, so it must carry its own leading "&amp;".
			/// </summary>
			public override string ToString()
			{
				return String.Format("WelriLor-2-0:{0}:gettype=http://www.elderen.com/2011/WelriLor-2-0:{1}&s_{2}={3}&schema={4}{5}", Type, RootType, SubstitutionGroup, SubstitutionElement, Schema, TagXSLT);
			}

			/// <summary>
			/// Turns Type into a spaced display caption. Two names are mapped by hand because the
			/// generic rules would split them wrongly: "AccountingNAVforNASDAQ" would become
			/// "Accounting NA Vfor NASDAQ" and "HoldingSMFs" would become "Holding SM Fs".
			/// </summary>
			public string WellFormedCaption()
			{
				string captionContainer = Type;
				switch (captionContainer)
				{
					case "AccountingNAVforNASDAQ":
						return "Accounting NAV for NASDAQ";
					case "HoldingSMFs":
						return "Holding SMFs";
					default:
						break;
				}
				var s = string.Copy(captionContainer);
				string retCaption = "";
				for (int i = 0; i < s.Length; i++)
				{
					// The first character is always upper-cased, so a Type such as "entityList"
					// still starts with "E". An empty Type skips the loop and yields "".
					if (i == 0)
					{
						retCaption += s[i].ToString().ToUpper();
						continue;
					}
					// Rule one inserts a space before a character that equals its own upper case
					// when the previous character does not, as in the 'X' of "EntityXref". An
					// underscore equals its upper case too, so it is excluded explicitly. Digits
					// count as upper case here.
					if (s[i].ToString().ToUpper() == s[i].ToString() &&
						s[i - 1].ToString().ToUpper() != s[i - 1].ToString() &&
						s[i].ToString() != "_")
					{
						retCaption += " ";
					}
					else if (s[i].ToString().ToUpper() == s[i].ToString() &&
							i + 1 < s.Length)
					{
						// Rule two splits an upper-case run before its last capital when a
						// lower-case letter follows. For "WarehouseGLBalances", 'G' gets a space
						// by rule one, 'L' gets none because 'B' follows, and 'B' gets one because
						// 'a' follows, giving "Warehouse GL Balances".
						if (s[i + 1].ToString().ToUpper() != s[i + 1].ToString())
						{
							retCaption += " ";
						}
					}
					retCaption += s[i].ToString();
				}

				return retCaption;
			}

			/// <summary>
			/// Names the element type directly, with no root transaction or substitution part.
			/// "EntityList" gives
			/// "&amp;gettype=&lt;namespace&gt;:EntityList&amp;schema=WelriLor-2-0".
			/// </summary>
			public string ElementURI()
			{
				return String.Format("&gettype=http://www.elderen.com/2011/WelriLor-2-0:{0}&schema={1}", Type, Schema);
			}

			/// <summary>
			/// Unlike ToString, this names the root type with a "Message" suffix. For "EntityList"
			/// under ENTITY it gives
			/// "&amp;gettype=&lt;namespace&gt;:EntityTransactionMessage&amp;s_entityObject=entityList&amp;schema=WelriLor-2-0".
			/// </summary>
			public string FullMessageURI()
			{
				string rootNameFirst = string.Empty;
				string substitutionMiddle = string.Empty;
				// Without a root type, as for the CONTROLMESSAGES base, the element type is used
				// alone and no substitution part is added.
				if (!string.IsNullOrEmpty(this.RootType))
				{
					rootNameFirst = this.RootType;
					// Adding the suffix only when it is missing keeps a root type that already
					// ends in "Message" from getting it twice.
					if (!rootNameFirst.EndsWith("Message"))
					{
						rootNameFirst += "Message";
					}

					// The substitution pair is added only when both halves are present, so an
					// incomplete pair never yields a dangling "&s_=".
					if (!string.IsNullOrEmpty(this.SubstitutionGroup) && !string.IsNullOrEmpty(this.SubstitutionElement))
                    {
						substitutionMiddle = string.Format("&s_{0}={1}", this.SubstitutionGroup, this.SubstitutionElement);
                    }

				}
				else
				{
					rootNameFirst = Type;
				}
				return String.Format("&gettype=http://www.elderen.com/2011/WelriLor-2-0:{0}{1}&schema={2}", rootNameFirst, substitutionMiddle, Schema);
			}
		}

		/// <summary>
		/// Selects both the list that getWelriLorObjectsList returns and the root, group and tag
		/// that GetRequestString assigns. Several values share one root, and CONTROLMESSAGES has no
		/// settings in GetRequestString.
		/// </summary>
		public enum WelriLorBase
		{
			ENTITY,
			WAREHOUSE,
			SMF,
			REFERENCE,
			CORPORATEACTIONS,
			ACCOUNTING,
			USER,
			CONTROLMESSAGES
		}

		/// <summary>
		/// Builds a reference for one type name. typeName needs at least one character because its
		/// first character is read directly. For ("EntityList", ENTITY) the result is Type
		/// "EntityList", RootType "EntityTransaction", SubstitutionGroup "entityObject",
		/// SubstitutionElement "entityList" and the entity transform tag.
		/// </summary>
		public static WelriLorObjectReference GetRequestString(string typeName, WelriLorBase baseType)
		{
			// The substitution element is the type name with only its first letter lowered:
			// "IssueFxRate" becomes "issueFxRate" and "SMFIdentifier" becomes "sMFIdentifier".
			string tempTypeName = char.ToLower(typeName[0]) + typeName.Substring(1);
			string tempRootType = "";
			string tempSubstitutionGroup = "";
			string tempTag = "";
			// A base with no case here, CONTROLMESSAGES, keeps all three values empty. Its
			// ToString then holds empty root and group slots.
			switch (baseType)
			{
				case WelriLorBase.ENTITY:
					tempRootType = "EntityTransaction";
					tempSubstitutionGroup = "entityObject";
					tempTag = "&xslt=transform-entity-2.xsl";
					break;
				// These three bases give identical references for the same type name, so the base
				// alone cannot be recovered from the request text.
				case WelriLorBase.REFERENCE:
				case WelriLorBase.SMF:
				case WelriLorBase.CORPORATEACTIONS:
					tempRootType = "ReferenceTransaction";
					tempSubstitutionGroup = "referenceObject";
					tempTag = "&xslt=transform-smf-2.xsl";
					break;
				case WelriLorBase.WAREHOUSE:
					tempRootType = "WarehouseTransaction";
					tempSubstitutionGroup = "warehouseObject";
					tempTag = "&xslt=transform-wh-2.xsl";
					break;
				case WelriLorBase.ACCOUNTING:
					tempRootType = "AccountingTransaction";
					tempSubstitutionGroup = "accountingObject";
					tempTag = "&xslt=transform-acc-2.xsl";
					break;
				// No transform tag is set for user types, so their ToString ends at the schema.
				case WelriLorBase.USER:
					tempRootType = "UserAdministrationTransaction";
					tempSubstitutionGroup = "userObject";
					break;
			}
			return new WelriLorObjectReference() { Type = typeName, RootType = tempRootType, SubstitutionGroup = tempSubstitutionGroup, SubstitutionElement = tempTypeName, TagXSLT = tempTag };
		}

		/// <summary>
		/// Every call rebuilds the chosen list from scratch, so sorting it never changes later
		/// results. CONTROLMESSAGES ignores forExtract and gives an empty array. A value outside
		/// the enum returns null.
		/// </summary>
		public static WelriLorObjectReference[] getWelriLorObjectsList(WelriLorBase baseObject, bool sortedResult = true, bool forExtract = false)
		{
			WelriLorObjectReference[] returnValue = null;
			switch (baseObject)
			{
				case WelriLorBase.ENTITY:
					returnValue = forExtract ? entityListExtract() : entityList();
					break;
				case WelriLorBase.WAREHOUSE:
					returnValue = forExtract ? warehouseListExtract() : warehouseList();
					break;
				case WelriLorBase.SMF:
					returnValue = forExtract ? smfListExtract() : smfList();
					break;
				case WelriLorBase.REFERENCE:
					returnValue = forExtract ? referenceListExtract() : referenceList();
					break;
				case WelriLorBase.CORPORATEACTIONS:
					returnValue = forExtract ? corporateActionsListExtract() : corporateActionsList();
					break;
				case WelriLorBase.ACCOUNTING:
					returnValue = forExtract ? accountingListExtract() : accountingList();
					break;
				case WelriLorBase.USER:
					returnValue = forExtract ? userListExtract() : userList();
					break;
				case WelriLorBase.CONTROLMESSAGES:
					// The empty array skips the sort below, and getPanelList turns it into an
					// empty string array.
					returnValue = controlMessagesList();
					break;
			}

			// Sorting is by Type only, with culture-aware, case-insensitive comparison, so
			// "GIPSComposite" and "GenericIssueAnalytic" are ordered ignoring case.
			if (sortedResult && returnValue != null && returnValue.Length != 0)
			{
				Array.Sort(returnValue, delegate (WelriLorObjectReference x, WelriLorObjectReference y) {
					return String.Compare(x.Type, y.Type, StringComparison.CurrentCultureIgnoreCase);
				});
			}
			return returnValue;
		}

		/// <summary>
		/// Produces the full request texts from ToString, the same text CheckWelriLorSelectedType
		/// matches. A baseObject outside the enum makes the list null and Select throws.
		/// </summary>
		public static string[] getPanelList(WelriLorBase baseObject, bool isSort = true, bool isExtract = false)
		{
			var temp = getWelriLorObjectsList(baseObject, isSort, isExtract);
			return temp.Select(s => s.ToString()).ToArray();
		}

		/// <summary>
		/// Reports whether link equals, character for character, the ToString of a type in certain
		/// lists. The list methods are rebuilt on every pass, and returnValue is only reached,
		/// still false, when nothing matched.
		/// </summary>
		public static bool CheckWelriLorSelectedType(string link, bool isSelectedExtract)
		{
			bool returnValue = false;
			// The full-list branch scans the entity, reference, SMF and warehouse lists only. Text
			// built from the corporate-actions, accounting or user lists is therefore rejected
			// here.
			if (!isSelectedExtract)
			{
				// List order does not matter because only membership is tested. The first equal
				// string returns at once.
				foreach (var entityItem in entityList())
				{
					if (link == entityItem.ToString())
					{
						return true;
					}
				}

				foreach (var referenceItem in referenceList())
				{
					if (link == referenceItem.ToString())
					{
						return true;
					}
				}

				foreach (var smfItem in smfList())
                {
					if (link == smfItem.ToString())
					{
						return true;
					}
				}

				foreach (var warehouseItem in warehouseList())
				{
					if (link == warehouseItem.ToString())
					{
						return true;
					}
				}
			}
			else
            {
				// The extract branch adds the corporate-actions and accounting extract lists, but
				// it still skips the user list.
				foreach (var entityItem in entityListExtract())
				{
					if (link == entityItem.ToString())
					{
						return true;
					}
				}

				foreach (var referenceItem in referenceListExtract())
				{
					if (link == referenceItem.ToString())
					{
						return true;
					}
				}

				foreach (var smfItem in smfListExtract())
				{
					if (link == smfItem.ToString())
					{
						return true;
					}
				}

				foreach (var warehouseItem in warehouseListExtract())
				{
					if (link == warehouseItem.ToString())
					{
						return true;
					}
				}

				foreach (var corporateActionItem in corporateActionsListExtract())
				{
					if (link == corporateActionItem.ToString())
					{
						return true;
					}
				}

				foreach (var accountingItem in accountingListExtract())
				{
					if (link == accountingItem.ToString())
					{
						return true;
					}
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Entity types for the full ENTITY list. Each entry passes ENTITY, so all share the entity
		/// root, group and transform tag.
		/// </summary>
		static WelriLorObjectReference[] entityList()
		{
			return new WelriLorObjectReference[] {
				GetRequestString ("EntityLiquidity", WelriLorBase.ENTITY),
				GetRequestString ("EntityList", WelriLorBase.ENTITY),
				GetRequestString ("EntityToList", WelriLorBase.ENTITY),
				GetRequestString ("EntityComposite", WelriLorBase.ENTITY),
				GetRequestString ("EntityToComposite", WelriLorBase.ENTITY),
				GetRequestString ("EntityBankRelationship", WelriLorBase.ENTITY),
				GetRequestString ("EntityAccountingBasis", WelriLorBase.ENTITY),
				GetRequestString ("EntityAccountingStatus", WelriLorBase.ENTITY),
				GetRequestString ("EntityManagerRelationship", WelriLorBase.ENTITY),
				GetRequestString ("EntityShareClass", WelriLorBase.ENTITY),
				GetRequestString ("GenericEntity", WelriLorBase.ENTITY),
				GetRequestString ("EntityXref", WelriLorBase.ENTITY),
				GetRequestString ("EntityIdentifiers", WelriLorBase.ENTITY),
				GetRequestString ("EntityManager", WelriLorBase.ENTITY),
				GetRequestString ("CompositeEntityList", WelriLorBase.ENTITY),
				GetRequestString ("BenchmarkAssignment", WelriLorBase.ENTITY),
				GetRequestString ("CustomBenchmark", WelriLorBase.ENTITY),
				GetRequestString ("EntityPeerGroupRanking", WelriLorBase.ENTITY),
				GetRequestString ("EntityAnalytic", WelriLorBase.ENTITY),
				GetRequestString ("EntityAccountingPeriods", WelriLorBase.ENTITY),
				GetRequestString ("EntitiesInList", WelriLorBase.ENTITY),
				GetRequestString ("EntityStatistic", WelriLorBase.ENTITY),
				GetRequestString ("EntityRegulatory", WelriLorBase.ENTITY),
				GetRequestString ("EntityCollateralSumm", WelriLorBase.ENTITY),
				GetRequestString ("EntitySecurityLending", WelriLorBase.ENTITY),
				GetRequestString ("EntityRating", WelriLorBase.ENTITY)
				};
		}

		/// <summary>
		/// Extract version of the entity list. Every name here also appears in entityList, so
		/// extract selections are a subset of the full ones for this base.
		/// </summary>
		static WelriLorObjectReference[] entityListExtract()
		{
            return new WelriLorObjectReference[] {
                GetRequestString ("EntityList", WelriLorBase.ENTITY),
                GetRequestString ("EntityComposite", WelriLorBase.ENTITY),
                GetRequestString ("EntityBankRelationship", WelriLorBase.ENTITY),
                GetRequestString ("EntityAccountingBasis", WelriLorBase.ENTITY),
                GetRequestString ("EntityManagerRelationship", WelriLorBase.ENTITY),
                GetRequestString ("GenericEntity", WelriLorBase.ENTITY),
                GetRequestString ("EntityXref", WelriLorBase.ENTITY),
                GetRequestString ("EntityManager", WelriLorBase.ENTITY),
                GetRequestString ("CompositeEntityList", WelriLorBase.ENTITY),
                GetRequestString ("EntityAccountingPeriods", WelriLorBase.ENTITY),
				GetRequestString ("EntitiesInList", WelriLorBase.ENTITY),
				GetRequestString ("BenchmarkAssignment", WelriLorBase.ENTITY),
				GetRequestString ("CustomBenchmark", WelriLorBase.ENTITY),
				GetRequestString ("EntityPeerGroupRanking", WelriLorBase.ENTITY),
				GetRequestString ("EntityAnalytic", WelriLorBase.ENTITY)
				};
		}
		/// <summary>
		/// One entry, "HoldingSMFs", is built with the SMF base. Its request text therefore carries
		/// the reference root and SMF transform tag even though it is listed with warehouse types.
		/// </summary>
		static WelriLorObjectReference[] warehouseList()
		{
			return new WelriLorObjectReference[] {
				GetRequestString ("InsuranceValuationLot", WelriLorBase.WAREHOUSE),
				GetRequestString ("HoldingSMFs", WelriLorBase.SMF),
				GetRequestString ("WarehouseOpenLot", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseCloseLot", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehousePosition", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseTrade", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseTradeCharges", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseCashActivity", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehousePerformance", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseNAV", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehousePendingTrade", WelriLorBase.WAREHOUSE),
				GetRequestString ("CustodyRestrictionActivity", WelriLorBase.WAREHOUSE),
				GetRequestString ("CustodyRestrictionBalance", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseBrokerTradeQuote", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseCashFlowProjection", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseGLBalances", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseNAVMulti", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseNAVMonthEnd", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseDisclosureStatus", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseWashSaleTrade", WelriLorBase.WAREHOUSE)
				};
		}
		/// <summary>
		/// Extract version of the warehouse list. It holds only WAREHOUSE-based types, so
		/// "HoldingSMFs" is not offered for extract.
		/// </summary>
		static WelriLorObjectReference[] warehouseListExtract()
		{
			return new WelriLorObjectReference[] {
				GetRequestString ("WarehouseOpenLot", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseCloseLot", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehousePosition", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseTrade", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseCashActivity", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehousePerformance", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseNAV", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehousePendingTrade", WelriLorBase.WAREHOUSE),
				GetRequestString ("CustodyRestrictionActivity", WelriLorBase.WAREHOUSE),
				GetRequestString ("CustodyRestrictionBalance", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseBrokerTradeQuote", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseGLBalances", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseNAVMulti", WelriLorBase.WAREHOUSE),
				GetRequestString ("WarehouseNAVMonthEnd", WelriLorBase.WAREHOUSE),
				GetRequestString ("InsuranceValuationLot", WelriLorBase.WAREHOUSE)
				};
		}

		/// <summary>
		/// Full SMF list, all built with the SMF base.
		/// </summary>
		static WelriLorObjectReference[] smfList()
		{
			return new WelriLorObjectReference[] {
				GetRequestString ("GenericSMF", WelriLorBase.SMF),
				GetRequestString ("UnderlyingSMF", WelriLorBase.SMF),
				GetRequestString ("MultilegSMF", WelriLorBase.SMF)
				};
		}
		static WelriLorObjectReference[] smfListExtract()
		{
			return new WelriLorObjectReference[] {
				GetRequestString ("GenericSMF", WelriLorBase.SMF),
				GetRequestString ("MultilegSMF", WelriLorBase.SMF)
				};
		}

		/// <summary>
		/// Full reference list. The order is kept only when the caller turns sorting off.
		/// </summary>
		static WelriLorObjectReference[] referenceList()
		{
			return new WelriLorObjectReference[] {
				GetRequestString ("IssueAnalytic", WelriLorBase.REFERENCE),
				GetRequestString ("AnalyticEquity", WelriLorBase.REFERENCE),
				GetRequestString ("AnalyticFI", WelriLorBase.REFERENCE),
				GetRequestString ("ClientCommunication", WelriLorBase.REFERENCE),
				GetRequestString ("IssueFxRate", WelriLorBase.REFERENCE),
				GetRequestString ("IssueFxPcRate", WelriLorBase.REFERENCE),
				GetRequestString ("IssuePcPrice", WelriLorBase.REFERENCE),
				GetRequestString ("IssuePrice", WelriLorBase.REFERENCE),
				GetRequestString ("IssueVariableRate", WelriLorBase.REFERENCE),
				GetRequestString ("Rating", WelriLorBase.REFERENCE),
				GetRequestString ("IssuerESG", WelriLorBase.REFERENCE),
				GetRequestString ("IssuerRating", WelriLorBase.REFERENCE),
				GetRequestString ("Schedule", WelriLorBase.REFERENCE),
				GetRequestString ("CodeValue", WelriLorBase.REFERENCE),
				GetRequestString ("CodeCategory", WelriLorBase.REFERENCE),
				GetRequestString ("CodeTranslation", WelriLorBase.REFERENCE),
				GetRequestString ("ExchangePrice", WelriLorBase.REFERENCE),
				GetRequestString ("Calendar", WelriLorBase.REFERENCE),
				GetRequestString ("CalendarHoliday", WelriLorBase.REFERENCE),
				GetRequestString ("GenericIssueAnalytic", WelriLorBase.REFERENCE),
				GetRequestString ("GIPSDisclosures", WelriLorBase.REFERENCE),
				GetRequestString ("GIPSComposite", WelriLorBase.REFERENCE),


				GetRequestString ("TimeSeries", WelriLorBase.REFERENCE),

				GetRequestString ("Issuer", WelriLorBase.REFERENCE),
				GetRequestString ("IssuerOrganization", WelriLorBase.REFERENCE),
				GetRequestString ("IssuerRole", WelriLorBase.REFERENCE),
				GetRequestString ("IssuerRelationship", WelriLorBase.REFERENCE),
				GetRequestString ("VendorCashFlow", WelriLorBase.REFERENCE),
				GetRequestString ("SecurityNotes", WelriLorBase.REFERENCE),
				GetRequestString ("Factor", WelriLorBase.REFERENCE),
				GetRequestString ("TradeQuotes", WelriLorBase.REFERENCE),
				GetRequestString ("SMFIdentifier", WelriLorBase.REFERENCE),
				GetRequestString ("SMFIdentifiers", WelriLorBase.REFERENCE),

				GetRequestString ("ErrorDefinition", WelriLorBase.REFERENCE),

				GetRequestString ("YieldCurve", WelriLorBase.REFERENCE),
				GetRequestString ("Client", WelriLorBase.REFERENCE),


				GetRequestString ("CalendarBusinessDates", WelriLorBase.REFERENCE),

				GetRequestString ("IssuerEntityRelationship", WelriLorBase.REFERENCE),
				GetRequestString ("RunTimeStamps", WelriLorBase.REFERENCE),
				GetRequestString ("EntityEntitlementList", WelriLorBase.REFERENCE),
				GetRequestString ("LedgerNotes", WelriLorBase.REFERENCE),
				GetRequestString ("ReportDictionary", WelriLorBase.REFERENCE),
				GetRequestString ("NaicDesignation", WelriLorBase.REFERENCE),
                GetRequestString ("MDCLineageGraph", WelriLorBase.REFERENCE),
                GetRequestString ("PaceCalendar", WelriLorBase.REFERENCE),
				GetRequestString ("ForwardPoints", WelriLorBase.REFERENCE),
				GetRequestString ("SecurityOverrides", WelriLorBase.REFERENCE),
				GetRequestString ("IssuerRegulatory", WelriLorBase.REFERENCE),
				GetRequestString ("IssuerAnalytic", WelriLorBase.REFERENCE),
				GetRequestString ("IssuerXref", WelriLorBase.REFERENCE),
				GetRequestString ("IssueFxRateDemand", WelriLorBase.REFERENCE),
				GetRequestString ("PricingSystemSetting", WelriLorBase.REFERENCE),
				GetRequestString ("PaceSystem", WelriLorBase.REFERENCE),
				GetRequestString ("EarningsTimePeriod", WelriLorBase.REFERENCE)
				};
		}
		/// <summary>
		/// Extract version of the reference list. All of its entries use the REFERENCE base, like
		/// the full list.
		/// </summary>
		static WelriLorObjectReference[] referenceListExtract()
		{
			return new WelriLorObjectReference[] {
				GetRequestString ("ClientCommunication", WelriLorBase.REFERENCE),
				GetRequestString ("IssueFxRate", WelriLorBase.REFERENCE),
				GetRequestString ("IssueFxPcRate", WelriLorBase.REFERENCE),
				GetRequestString ("IssuePrice", WelriLorBase.REFERENCE),
				GetRequestString ("IssueVariableRate", WelriLorBase.REFERENCE),
				GetRequestString ("Rating", WelriLorBase.REFERENCE),
				GetRequestString ("IssuerRating", WelriLorBase.REFERENCE),
				GetRequestString ("Schedule", WelriLorBase.REFERENCE),
				GetRequestString ("CodeValue", WelriLorBase.REFERENCE),
				GetRequestString ("CodeCategory", WelriLorBase.REFERENCE),
				GetRequestString ("CodeTranslation", WelriLorBase.REFERENCE),
				GetRequestString ("ExchangePrice", WelriLorBase.REFERENCE),
				GetRequestString ("Calendar", WelriLorBase.REFERENCE),
				GetRequestString ("CalendarHoliday", WelriLorBase.REFERENCE),
				GetRequestString ("GenericIssueAnalytic", WelriLorBase.REFERENCE),
				GetRequestString ("GIPSDisclosures", WelriLorBase.REFERENCE),
				GetRequestString ("GIPSComposite", WelriLorBase.REFERENCE),
				GetRequestString ("TimeSeries", WelriLorBase.REFERENCE),
				GetRequestString ("Issuer", WelriLorBase.REFERENCE),
				GetRequestString ("IssuerOrganization", WelriLorBase.REFERENCE),
				GetRequestString ("IssuerRole", WelriLorBase.REFERENCE),
				GetRequestString ("IssuerRelationship", WelriLorBase.REFERENCE),
				GetRequestString ("TradeQuotes", WelriLorBase.REFERENCE),
				GetRequestString ("SMFIdentifiers", WelriLorBase.REFERENCE),
				GetRequestString ("ErrorDefinition", WelriLorBase.REFERENCE),
				GetRequestString ("YieldCurve", WelriLorBase.REFERENCE),
				GetRequestString ("Client", WelriLorBase.REFERENCE),
				GetRequestString ("CalendarBusinessDates", WelriLorBase.REFERENCE),
				GetRequestString ("IssuerEntityRelationship", WelriLorBase.REFERENCE),
				GetRequestString ("IssueFxRateDemand", WelriLorBase.REFERENCE),
				GetRequestString ("PricingSystemSetting", WelriLorBase.REFERENCE),
				GetRequestString ("PaceSystem", WelriLorBase.REFERENCE),
				GetRequestString ("EarningsTimePeriod", WelriLorBase.REFERENCE)
                };
		}

		/// <summary>
		/// These entries pass REFERENCE rather than CORPORATEACTIONS. The two give the same
		/// reference, so the request text is unaffected.
		/// </summary>
		static WelriLorObjectReference[] corporateActionsList()
		{
			return new WelriLorObjectReference[] {
				GetRequestString ("GenericCA", WelriLorBase.REFERENCE),
				GetRequestString ("VoluntaryCAElection", WelriLorBase.REFERENCE),
				GetRequestString ("MandatoryCAExclusion", WelriLorBase.REFERENCE)
				};
		}
		static WelriLorObjectReference[] corporateActionsListExtract()
		{
			return new WelriLorObjectReference[] {
				GetRequestString ("GenericCA", WelriLorBase.REFERENCE),
				GetRequestString ("VoluntaryCAElection", WelriLorBase.REFERENCE)
				};
		}

		/// <summary>
		/// Full accounting list. It includes "AccountingNAVforNASDAQ", one of the two names
		/// WellFormedCaption maps by hand.
		/// </summary>
		static WelriLorObjectReference[] accountingList()
		{
			return new WelriLorObjectReference[] {
				GetRequestString ("CashProjections", WelriLorBase.ACCOUNTING),
				GetRequestString ("AccountingTrade", WelriLorBase.ACCOUNTING),
				GetRequestString ("GeneralLedgerActivity", WelriLorBase.ACCOUNTING),
				GetRequestString ("AccountingCash", WelriLorBase.ACCOUNTING),
				GetRequestString ("AccountingAssetCash", WelriLorBase.ACCOUNTING),
				GetRequestString ("AccountingReclaimCash", WelriLorBase.ACCOUNTING),
				GetRequestString ("TradedCashActivity", WelriLorBase.ACCOUNTING),
				GetRequestString ("CostBasisAdjustment", WelriLorBase.ACCOUNTING),
				GetRequestString ("MultipleLegAccountingTrade", WelriLorBase.ACCOUNTING),
				GetRequestString ("Impairments", WelriLorBase.ACCOUNTING),
				GetRequestString ("SubscribeRedeem", WelriLorBase.ACCOUNTING),
				GetRequestString ("TrialBalance", WelriLorBase.ACCOUNTING),
				GetRequestString ("UnsettledTransactions", WelriLorBase.ACCOUNTING),
				GetRequestString ("FairValueComparison", WelriLorBase.ACCOUNTING),
				GetRequestString ("SettledCashActivity", WelriLorBase.ACCOUNTING),
				GetRequestString ("AccountingAccruedIncome", WelriLorBase.ACCOUNTING),
				GetRequestString ("DistributionActivity", WelriLorBase.ACCOUNTING),
				GetRequestString ("DailyYieldMillRate", WelriLorBase.ACCOUNTING),
				GetRequestString ("CustomLedgerAccount", WelriLorBase.ACCOUNTING),
				GetRequestString ("WorkingTrialBalance", WelriLorBase.ACCOUNTING),
				GetRequestString ("UnapprovedVariationMargin", WelriLorBase.ACCOUNTING),
				GetRequestString ("AccountingIntradayNAV", WelriLorBase.ACCOUNTING),
				GetRequestString ("AccountingNAVforNASDAQ", WelriLorBase.ACCOUNTING),
				GetRequestString ("ConsolidatedEarnedIncome", WelriLorBase.ACCOUNTING),
				GetRequestString ("AccountingCashJournal", WelriLorBase.ACCOUNTING),
				GetRequestString ("RealizedGainLoss", WelriLorBase.ACCOUNTING),
				GetRequestString ("OpenRecPayMulti", WelriLorBase.ACCOUNTING),
				GetRequestString ("MonthlyPortfolioValuation", WelriLorBase.ACCOUNTING),
				GetRequestString ("PortfolioValuation", WelriLorBase.ACCOUNTING),
				GetRequestString ("AccountingRejection", WelriLorBase.ACCOUNTING),
				GetRequestString ("PreferredShare", WelriLorBase.ACCOUNTING),
				GetRequestString ("MasterFeederRelationship", WelriLorBase.ACCOUNTING),
				GetRequestString ("BankCashSettlement", WelriLorBase.ACCOUNTING)
				};
		}
		static WelriLorObjectReference[] accountingListExtract()
		{
			return new WelriLorObjectReference[] {
				GetRequestString ("CashProjections", WelriLorBase.ACCOUNTING),
				GetRequestString ("TrialBalance", WelriLorBase.ACCOUNTING),
				GetRequestString ("GeneralLedgerActivity", WelriLorBase.ACCOUNTING),
				GetRequestString ("TradedCashActivity", WelriLorBase.ACCOUNTING),
				GetRequestString ("SettledCashActivity", WelriLorBase.ACCOUNTING),
				GetRequestString ("SubscribeRedeem", WelriLorBase.ACCOUNTING),
				GetRequestString ("DailyYieldMillRate", WelriLorBase.ACCOUNTING),
				GetRequestString ("AccountingCashJournal", WelriLorBase.ACCOUNTING),
				GetRequestString ("UnsettledTransactions", WelriLorBase.ACCOUNTING),
				GetRequestString ("RealizedGainLoss", WelriLorBase.ACCOUNTING),
				GetRequestString ("DistributionActivity", WelriLorBase.ACCOUNTING),
				GetRequestString ("FairValueComparison", WelriLorBase.ACCOUNTING),
				GetRequestString ("UnapprovedVariationMargin", WelriLorBase.ACCOUNTING),
				GetRequestString ("AccountingIntradayNAV", WelriLorBase.ACCOUNTING),
				GetRequestString ("AccountingNAVforNASDAQ", WelriLorBase.ACCOUNTING),
                GetRequestString ("ConsolidatedEarnedIncome", WelriLorBase.ACCOUNTING)
				};
		}
		/// <summary>
		/// Always empty, so CONTROLMESSAGES offers no selectable types whatever the extract flag.
		/// </summary>
		static WelriLorObjectReference[] controlMessagesList()
		{
			return new WelriLorObjectReference[] { };
		}
		/// <summary>
		/// The full and extract user lists hold the same three types in the same order.
		/// </summary>
		static WelriLorObjectReference[] userList()
		{
			return new WelriLorObjectReference[] {
				GetRequestString ("User", WelriLorBase.USER),
				GetRequestString ("Group", WelriLorBase.USER),
				GetRequestString ("Entitlement", WelriLorBase.USER)
				};
		}

		static WelriLorObjectReference[] userListExtract()
		{
			return new WelriLorObjectReference[] {
				GetRequestString ("User", WelriLorBase.USER),
				GetRequestString ("Group", WelriLorBase.USER),
				GetRequestString ("Entitlement", WelriLorBase.USER)
				};
		}
		/// <summary>
		/// Response cache keyed by the exact URI string. It grows with each new URI until
		/// ClearWelriLorCache is called.
		/// </summary>
		private static Dictionary<string, string> welriLorXRWStrings = new Dictionary<string, string>();
		/// <summary>
		/// Empties the response cache, so the next GetWelriLorXRW call for any URI sends a new
		/// request.
		/// </summary>
		public static void ClearWelriLorCache()
		{
			welriLorXRWStrings.Clear();
		}
		/// <summary>
		/// Returns the cached response for uri when allowed, otherwise requests it again through
		/// FileManager.WelriLorRequest. A negative response gives an empty string and is not
		/// cached, so a later call retries.
		/// </summary>
		public static string GetWelriLorXRW(string uri, bool use_cached = true)
		{
			// With use_cached false, this lookup is skipped and a new request is always made, even
			// if the URI is already cached.
			if (use_cached && welriLorXRWStrings.ContainsKey(uri))
			{
				return welriLorXRWStrings[uri];
			}
			FileManager welriLorManager = new FileManager();

			FileManager.FileInfo response = welriLorManager.WelriLorRequest(uri, false);

			// A failed refresh leaves any older cached value untouched, and it still returns an
			// empty string to this caller.
			if (response.isNegative)
			{
				return string.Empty;
			}
			// This second check is needed because the use_cached false path can reach here with
			// the key already present. Add would then throw on the duplicate, while the indexer
			// overwrites the old value.
			if (welriLorXRWStrings.ContainsKey(uri))
			{
				welriLorXRWStrings[uri] = response.FileData;
			}
			else
			{
				welriLorXRWStrings.Add(uri, response.FileData);
			}
			
			return response.FileData;
		}
	}
}
