/*
 * Translates between object names, feed-type codes and import workflow names for regression test
 * cases, using four sorted lookup tables that the static constructor fills once, before any member
 * runs. In the extract direction most methods pass the name through unchanged. Delete and load go
 * through one table of object names and underscore-wrapped feed types, read forward by key or
 * backward by value. Each public method comes in a pair, one taking ActionType and one taking
 * GenerateActionType, with the same logic. The list methods also merge in feed types from a
 * Swagger instance when one is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TemplatedTestCase;

namespace RegressionTool.Editors.DISTestCase;

public static class FeedTypeConverter
{
    /// <summary>
    /// Maps delete-and-load object names such as "EntityList" to feed types in capitals between
    /// underscores, such as "_ENTITYLIST_". ObjectNameToFeedType reads it forward by key and
    /// FeedTypeToObjectName reads it backward by value. GetFeedTypesList uses its sorted keys as
    /// the choice list for Delete and Load.
    /// </summary>
    private static SortedDictionary<string, string> _DeleteAndLoad;

    /// <summary>
    /// Maps readable extract names, such as "Trial Balance", to extract feed codes. It ends with
    /// the same four short keys and comma-joined values as _ExtractFeedToFeed.
    /// </summary>
    private static SortedDictionary<string, string> _Extract;

    /// <summary>
    /// Holds extract feed codes, each mapped to itself, plus four short keys that map to one or
    /// more codes joined by commas. Its keys are the built-in part of the extract choice list in
    /// GetFeedTypesList.
    /// </summary>
    private static SortedDictionary<string, string> _ExtractFeedToFeed;

    /// <summary>
    /// Maps 13 of the extract feed codes to import service workflow names for
    /// FeedTypeToImportServiceWorkflow. A code outside these 13 has no workflow.
    /// </summary>
    private static SortedDictionary<string, string> _ExtractFeedToImportServiceWorkflow;

    /// <summary>
    /// The runtime runs this once, before the first use of any member, so every method sees the
    /// tables already filled. All four dictionaries are created before the try block, so none of
    /// them is null even if filling stops part way.
    /// </summary>
    static FeedTypeConverter()
    {
        _ExtractFeedToFeed = new SortedDictionary<string, string>();
        _Extract = new SortedDictionary<string, string>();
        _DeleteAndLoad = new SortedDictionary<string, string>();
        _ExtractFeedToImportServiceWorkflow = new SortedDictionary<string, string>();
        // SortedDictionary.Add throws on a repeated key. The empty catch swallows that exception,
        // and every Add after the failing one is skipped. A repeated key therefore silently drops
        // the rest of the entries, in this table and in the tables filled after it, instead of
        // making each later use of the class throw TypeInitializationException. Check for an
        // existing key before inserting a new line anywhere below.
        try
        {
            // In these identity entries the key and the value are the same code. SortedDictionary
            // keeps its keys ordered by Comparer<string>.Default, so the order of these Add calls
            // does not matter. "CLIENTCOMMEXTRACT", added near the end, still comes out of Keys
            // just before "CLIENTEXTRACT".
            _ExtractFeedToFeed.Add("ACCRUEDINCOMEEXTRACT", "ACCRUEDINCOMEEXTRACT");
            _ExtractFeedToFeed.Add("CALBUSINESSDATESEXTRACT", "CALBUSINESSDATESEXTRACT");
            _ExtractFeedToFeed.Add("CALCULATEDATE", "CALCULATEDATE");
            _ExtractFeedToFeed.Add("CASHJOURNALEXTRACT", "CASHJOURNALEXTRACT");
            _ExtractFeedToFeed.Add("CASHPROJECTIONSEXTRACT", "CASHPROJECTIONSEXTRACT");
            _ExtractFeedToFeed.Add("CLIENTEXTRACT", "CLIENTEXTRACT");
            _ExtractFeedToFeed.Add("CODEEXTRACT", "CODEEXTRACT");
            _ExtractFeedToFeed.Add("CODETRANEXTRACT", "CODETRANEXTRACT");
            _ExtractFeedToFeed.Add("CODEVALEXTRACT", "CODEVALEXTRACT");
            _ExtractFeedToFeed.Add("CONSEARNEDINCOMEEXTRACT", "CONSEARNEDINCOMEEXTRACT");
            _ExtractFeedToFeed.Add("CUSTLEDGERACCTEXTRACT", "CUSTLEDGERACCTEXTRACT");
            _ExtractFeedToFeed.Add("DAILYYIELDMILLRATEEXTRACT", "DAILYYIELDMILLRATEEXTRACT");
            _ExtractFeedToFeed.Add("DEMANDLIST", "DEMANDLIST");
            _ExtractFeedToFeed.Add("DICTIONARYEXTRACT", "DICTIONARYEXTRACT");
            _ExtractFeedToFeed.Add("DISTRIBUTIONACTEXTRACT", "DISTRIBUTIONACTEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYACCBASISEXTRACT", "ENTITYACCBASISEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYACCPERIODSEXTRACT", "ENTITYACCPERIODSEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYANALYTICEXTRACT", "ENTITYANALYTICEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYBANKRELEXTRACT", "ENTITYBANKRELEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYCOMPOSITEEXTRACT", "ENTITYCOMPOSITEEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYCOMPOSITELISTEXTRACT", "ENTITYCOMPOSITELISTEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYENTITLEMENTLISTEXTRACT", "ENTITYENTITLEMENTLISTEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYEXTRACT", "ENTITYEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYLISTEXTRACT", "ENTITYLISTEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYLISTLISTEXTRACT", "ENTITYLISTLISTEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYMANAGEREXTRACT", "ENTITYMANAGEREXTRACT");
            _ExtractFeedToFeed.Add("ENTITYMANAGERRELEXTRACT", "ENTITYMANAGERRELEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYPEERGROUPRANKINGEXTRACT", "ENTITYPEERGROUPRANKINGEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYRATINGEXTRACT", "ENTITYRATINGEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYSHARECLASSEXTRACT", "ENTITYSHARECLASSEXTRACT");
            _ExtractFeedToFeed.Add("ENTITYXREFEXTRACT", "ENTITYXREFEXTRACT");
            _ExtractFeedToFeed.Add("EXCEPTIONDEFEXTRACT", "EXCEPTIONDEFEXTRACT");
            _ExtractFeedToFeed.Add("FACTOREXTRACT", "FACTOREXTRACT");
            _ExtractFeedToFeed.Add("FAIRVALUECOMPARISONEXTRACT", "FAIRVALUECOMPARISONEXTRACT");
            _ExtractFeedToFeed.Add("FINANCIALEVENTEXTRACT", "FINANCIALEVENTEXTRACT");
            _ExtractFeedToFeed.Add("FORWARDPOINTSEXTRACT", "FORWARDPOINTSEXTRACT");
            _ExtractFeedToFeed.Add("GENCORPACTIONSEXTRACT", "GENCORPACTIONSEXTRACT");
            _ExtractFeedToFeed.Add("GENISSUEANALYTICEXTRACT", "GENISSUEANALYTICEXTRACT");
            _ExtractFeedToFeed.Add("GENISSUEREXTRACT", "GENISSUEREXTRACT");
            _ExtractFeedToFeed.Add("INSURANCEVALUATIONLOTEXTRACT", "INSURANCEVALUATIONLOTEXTRACT");
            _ExtractFeedToFeed.Add("INTRADAYNAVEXTRACT", "INTRADAYNAVEXTRACT");
            _ExtractFeedToFeed.Add("ISSUEEXCHANGEPRICEEXTRACT", "ISSUEEXCHANGEPRICEEXTRACT");
            _ExtractFeedToFeed.Add("ISSUEFXPCRATEEXTRACT", "ISSUEFXPCRATEEXTRACT");
            _ExtractFeedToFeed.Add("ISSUEFXRATEEXTRACT", "ISSUEFXRATEEXTRACT");
            _ExtractFeedToFeed.Add("ISSUEPRICEEXTRACT", "ISSUEPRICEEXTRACT");
            _ExtractFeedToFeed.Add("ISSUERORGEXTRACT", "ISSUERORGEXTRACT");
            _ExtractFeedToFeed.Add("ISSUERRATINGEXTRACT", "ISSUERRATINGEXTRACT");
            _ExtractFeedToFeed.Add("ISSUERRELEXTRACT", "ISSUERRELEXTRACT");
            _ExtractFeedToFeed.Add("ISSUERROLEEXTRACT", "ISSUERROLEEXTRACT");
            _ExtractFeedToFeed.Add("ISSUEVARRATEEXTRACT", "ISSUEVARRATEEXTRACT");
            _ExtractFeedToFeed.Add("LEDGERNOTESEXTRACT", "LEDGERNOTESEXTRACT");
            _ExtractFeedToFeed.Add("NAICDESIGNATIONEXTRACT", "NAICDESIGNATIONEXTRACT");
            _ExtractFeedToFeed.Add("NAVFORNASDAQEXTRACT", "NAVFORNASDAQEXTRACT");
            _ExtractFeedToFeed.Add("OPENRECPAYMULTIEXTRACT", "OPENRECPAYMULTIEXTRACT");
            _ExtractFeedToFeed.Add("RATINGSEXTRACT", "RATINGSEXTRACT");
            _ExtractFeedToFeed.Add("REALIZEDGAINLOSSEXTRACT", "REALIZEDGAINLOSSEXTRACT");
            _ExtractFeedToFeed.Add("REFCALENDAREXTRACT", "REFCALENDAREXTRACT");
            _ExtractFeedToFeed.Add("REFCALENDARHOLIDAYEXTRACT", "REFCALENDARHOLIDAYEXTRACT");
            _ExtractFeedToFeed.Add("REFGIPSCOMPOSITEEXTRACT", "REFGIPSCOMPOSITEEXTRACT");
            _ExtractFeedToFeed.Add("REFGIPSDISCLOSUREEXTRACT", "REFGIPSDISCLOSUREEXTRACT");
            _ExtractFeedToFeed.Add("REFTIMESERIESEXTRACT", "REFTIMESERIESEXTRACT");
            _ExtractFeedToFeed.Add("REFTRADEQUOTESEXTRACT", "REFTRADEQUOTESEXTRACT");
            _ExtractFeedToFeed.Add("RPTTIMESTAMPS", "RPTTIMESTAMPS");
            _ExtractFeedToFeed.Add("RULEACCOUNTINGEXTRACT", "RULEACCOUNTINGEXTRACT");
            _ExtractFeedToFeed.Add("RULEAMORTSCHDLEXTRACT", "RULEAMORTSCHDLEXTRACT");
            _ExtractFeedToFeed.Add("RULEBASISPROCEXTRACT", "RULEBASISPROCEXTRACT");
            _ExtractFeedToFeed.Add("RULEBUWITHHOLDINGEXTRACT", "RULEBUWITHHOLDINGEXTRACT");
            _ExtractFeedToFeed.Add("RULECCSETTLEMENTEXTRACT", "RULECCSETTLEMENTEXTRACT");
            _ExtractFeedToFeed.Add("RULECONTRACTCASHEXTRACT", "RULECONTRACTCASHEXTRACT");
            _ExtractFeedToFeed.Add("RULEEARNTHRUEXTRACT", "RULEEARNTHRUEXTRACT");
            _ExtractFeedToFeed.Add("RULEPRIMCOSTBASISEXTRACT", "RULEPRIMCOSTBASISEXTRACT");
            _ExtractFeedToFeed.Add("SCHEDULEEXTRACT", "SCHEDULEEXTRACT");
            _ExtractFeedToFeed.Add("SECURITYOVERRIDESEXTRACT", "SECURITYOVERRIDESEXTRACT");
            _ExtractFeedToFeed.Add("SETTLEDCAEXTRACT", "SETTLEDCAEXTRACT");
            _ExtractFeedToFeed.Add("SMFEXTRACT", "SMFEXTRACT");
            _ExtractFeedToFeed.Add("SUBSCRIBEREEDEMEXTRACT", "SUBSCRIBEREEDEMEXTRACT");
            _ExtractFeedToFeed.Add("TRADEDCAEXTRACT", "TRADEDCAEXTRACT");
            _ExtractFeedToFeed.Add("TRIALBALANCEEXTRACT", "TRIALBALANCEEXTRACT");
            _ExtractFeedToFeed.Add("UNAPPROVEDVARMARGINEXTRACT", "UNAPPROVEDVARMARGINEXTRACT");
            _ExtractFeedToFeed.Add("UNSETTLEDTRANSACTIONSEXTRACT", "UNSETTLEDTRANSACTIONSEXTRACT");
            _ExtractFeedToFeed.Add("VOLCAELECTIONEXTRACT", "VOLCAELECTIONEXTRACT");
            _ExtractFeedToFeed.Add("WORKINGTRIALBALANCEEXTRACT", "WORKINGTRIALBALANCEEXTRACT");
            _ExtractFeedToFeed.Add("WRHSCASHACTIVITYEXTRACT", "WRHSCASHACTIVITYEXTRACT");
            _ExtractFeedToFeed.Add("WRHSCLOSELOTEXTRACT", "WRHSCLOSELOTEXTRACT");
            _ExtractFeedToFeed.Add("WRHSCSTDACTIVITYEXTRACT", "WRHSCSTDACTIVITYEXTRACT");
            _ExtractFeedToFeed.Add("WRHSCSTDBALANCEEXTRACT", "WRHSCSTDBALANCEEXTRACT");
            _ExtractFeedToFeed.Add("WRHSDISCLOSURESTATUSEXTRACT", "WRHSDISCLOSURESTATUSEXTRACT");
            _ExtractFeedToFeed.Add("WRHSNAVEXTRACT", "WRHSNAVEXTRACT");
            _ExtractFeedToFeed.Add("WRHSNAVMONTHENDEXTRACT", "WRHSNAVMONTHENDEXTRACT");
            _ExtractFeedToFeed.Add("WRHSOPENLOTEXTRACT", "WRHSOPENLOTEXTRACT");
            _ExtractFeedToFeed.Add("WRHSPENDINGTRADESEXTRACT", "WRHSPENDINGTRADESEXTRACT");
            _ExtractFeedToFeed.Add("WRHSPERFORMANCEEXTRACT", "WRHSPERFORMANCEEXTRACT");
            _ExtractFeedToFeed.Add("WRHSPOSITIONEXTRACT", "WRHSPOSITIONEXTRACT");
            _ExtractFeedToFeed.Add("WRHSTRADEEXTRACT", "WRHSTRADEEXTRACT");
            _ExtractFeedToFeed.Add("WRHSWASHSALETRADEEXTRACT", "WRHSWASHSALETRADEEXTRACT");
            _ExtractFeedToFeed.Add("XREFEXTRACT", "XREFEXTRACT");
            _ExtractFeedToFeed.Add("YIELDCURVEEXTRACT", "YIELDCURVEEXTRACT");
            _ExtractFeedToFeed.Add("CLIENTCOMMEXTRACT", "CLIENTCOMMEXTRACT");
            _ExtractFeedToFeed.Add("ACCOUNTINGTRADEEXTRACT", "ACCOUNTINGTRADEEXTRACT");
            _ExtractFeedToFeed.Add("WRHSBROKTRDQUOTEEXTRACT", "WRHSBROKTRDQUOTEEXTRACT");
            _ExtractFeedToFeed.Add("WRHSGLDETAILPOSTINGEXTRACT", "WRHSGLDETAILPOSTINGEXTRACT");
            _ExtractFeedToFeed.Add("WRHSNAVMULTIEXTRACT", "WRHSNAVMULTIEXTRACT");
            _ExtractFeedToFeed.Add("GLACTIVITYEXTRACT", "GLACTIVITYEXTRACT");
            _ExtractFeedToFeed.Add("WRHSCASHFLOWPROJEXTRACT", "WRHSCASHFLOWPROJEXTRACT");
            _ExtractFeedToFeed.Add("RULEMONTHENDDATEEXTRACT", "RULEMONTHENDDATEEXTRACT");
            // These four short keys are not codes themselves. Each one maps to one or more extract
            // codes joined by a comma; "PRI", for example, maps to two codes. They are still keys,
            // so GetFeedTypesList offers them alongside the plain codes.
            _ExtractFeedToFeed.Add("PRI", "ISSUEPRICEEXTRACT,ISSUEEXCHANGEPRICEEXTRACT");
            _ExtractFeedToFeed.Add("FXG", "ISSUEFXRATEEXTRACT");
            _ExtractFeedToFeed.Add("CPA", "VOLCAELECTIONEXTRACT");
            _ExtractFeedToFeed.Add("IIF", "ISSUERORGEXTRACT,ISSUERRELEXTRACT");
            // Each readable name maps to a code from the identity entries above, but not every
            // code has a name here. ENTITYANALYTICEXTRACT, ENTITYRATINGEXTRACT and XREFEXTRACT,
            // for example, have no entry in this table.
            _Extract.Add("Accrued Income", "ACCRUEDINCOMEEXTRACT");
            _Extract.Add("Calendar Business Dates", "CALBUSINESSDATESEXTRACT");
            _Extract.Add("Calculate Date", "CALCULATEDATE");
            _Extract.Add("Cash Journal", "CASHJOURNALEXTRACT");
            _Extract.Add("Cash Projections", "CASHPROJECTIONSEXTRACT");
            _Extract.Add("Client", "CLIENTEXTRACT");
            _Extract.Add("Code Category", "CODEEXTRACT");
            _Extract.Add("Code Translation", "CODETRANEXTRACT");
            _Extract.Add("Code Value", "CODEVALEXTRACT");
            _Extract.Add("Consearned Income", "CONSEARNEDINCOMEEXTRACT");
            _Extract.Add("Custom Ledger Account", "CUSTLEDGERACCTEXTRACT");
            _Extract.Add("Daily Yield Mill Rate", "DAILYYIELDMILLRATEEXTRACT");
            _Extract.Add("Demand List", "DEMANDLIST");
            _Extract.Add("Report Dictionary", "DICTIONARYEXTRACT");
            _Extract.Add("Distribution Activity", "DISTRIBUTIONACTEXTRACT");
            _Extract.Add("Entity Accounting Basis", "ENTITYACCBASISEXTRACT");
            _Extract.Add("Entity Accounting Periods", "ENTITYACCPERIODSEXTRACT");
            _Extract.Add("Entity Bank Relationship", "ENTITYBANKRELEXTRACT");
            _Extract.Add("Entity Composite", "ENTITYCOMPOSITEEXTRACT");
            _Extract.Add("Composite Entity List", "ENTITYCOMPOSITELISTEXTRACT");
            _Extract.Add("Entity Entitlement List", "ENTITYENTITLEMENTLISTEXTRACT");
            _Extract.Add("Generic Entity", "ENTITYEXTRACT");
            _Extract.Add("Entity List", "ENTITYLISTEXTRACT");
            _Extract.Add("Entities In List", "ENTITYLISTLISTEXTRACT");
            _Extract.Add("Entity Manager", "ENTITYMANAGEREXTRACT");
            _Extract.Add("Entity Manager Relationship", "ENTITYMANAGERRELEXTRACT");
            _Extract.Add("Entity Share Class", "ENTITYSHARECLASSEXTRACT");
            _Extract.Add("Entity XREF", "ENTITYXREFEXTRACT");
            _Extract.Add("Error Definition", "EXCEPTIONDEFEXTRACT");
            _Extract.Add("Factor", "FACTOREXTRACT");
            _Extract.Add("Fair Value Comparison", "FAIRVALUECOMPARISONEXTRACT");
            _Extract.Add("Financial Event", "FINANCIALEVENTEXTRACT");
            _Extract.Add("Forward Points", "FORWARDPOINTSEXTRACT");
            _Extract.Add("Generic Corporate Actions", "GENCORPACTIONSEXTRACT");
            _Extract.Add("Generic Issue Analytic", "GENISSUEANALYTICEXTRACT");
            _Extract.Add("Issuer", "GENISSUEREXTRACT");
            _Extract.Add("Insurance Valuation Lot", "INSURANCEVALUATIONLOTEXTRACT");
            _Extract.Add("Accounting Intraday NAV", "INTRADAYNAVEXTRACT");
            _Extract.Add("Exchange Price", "ISSUEEXCHANGEPRICEEXTRACT");
            _Extract.Add("Issue Fx Pc Rate", "ISSUEFXPCRATEEXTRACT");
            _Extract.Add("Issue Fx Rate", "ISSUEFXRATEEXTRACT");
            _Extract.Add("Issue Price", "ISSUEPRICEEXTRACT");
            _Extract.Add("Issuer Organization", "ISSUERORGEXTRACT");
            _Extract.Add("Issuer Rating", "ISSUERRATINGEXTRACT");
            _Extract.Add("Issuer Relationship", "ISSUERRELEXTRACT");
            _Extract.Add("Issuer Role", "ISSUERROLEEXTRACT");
            _Extract.Add("Issue Variable Rate", "ISSUEVARRATEEXTRACT");
            _Extract.Add("Ledger Notes", "LEDGERNOTESEXTRACT");
            _Extract.Add("NAIC Designation", "NAICDESIGNATIONEXTRACT");
            _Extract.Add("Accounting NAV for NASDAQ", "NAVFORNASDAQEXTRACT");
            _Extract.Add("Open Rec Pay Multi", "OPENRECPAYMULTIEXTRACT");
            _Extract.Add("Rating", "RATINGSEXTRACT");
            _Extract.Add("Realized Gain Loss", "REALIZEDGAINLOSSEXTRACT");
            _Extract.Add("Calendar", "REFCALENDAREXTRACT");
            _Extract.Add("Calendar Holiday", "REFCALENDARHOLIDAYEXTRACT");
            _Extract.Add("GIPS Composite", "REFGIPSCOMPOSITEEXTRACT");
            _Extract.Add("GIPS Disclosure", "REFGIPSDISCLOSUREEXTRACT");
            _Extract.Add("Time Series", "REFTIMESERIESEXTRACT");
            _Extract.Add("Trade Quote", "REFTRADEQUOTESEXTRACT");
            _Extract.Add("Run Time Stamps", "RPTTIMESTAMPS");
            _Extract.Add("Accounting Rule", "RULEACCOUNTINGEXTRACT");
            _Extract.Add("Amortization Schedule Rule", "RULEAMORTSCHDLEXTRACT");
            _Extract.Add("Basis Processing Rule", "RULEBASISPROCEXTRACT");
            _Extract.Add("Backup Withholding Rule", "RULEBUWITHHOLDINGEXTRACT");
            _Extract.Add("Contractual Cash Settlement Rule", "RULECCSETTLEMENTEXTRACT");
            _Extract.Add("Contract Cash Rule", "RULECONTRACTCASHEXTRACT");
            _Extract.Add("Earn Thru Rule", "RULEEARNTHRUEXTRACT");
            _Extract.Add("Primary Mixed Cost Basis Rule", "RULEPRIMCOSTBASISEXTRACT");
            _Extract.Add("Schedule", "SCHEDULEEXTRACT");
            _Extract.Add("Security Overrides", "SECURITYOVERRIDESEXTRACT");
            _Extract.Add("Settled Cash Activity", "SETTLEDCAEXTRACT");
            _Extract.Add("Generic SMF", "SMFEXTRACT");
            _Extract.Add("Subscribe Redeem", "SUBSCRIBEREEDEMEXTRACT");
            _Extract.Add("Traded Cash Activity", "TRADEDCAEXTRACT");
            _Extract.Add("Trial Balance", "TRIALBALANCEEXTRACT");
            // This key holds a no-break space (U+00A0) between its first two words. Only a string
            // with that exact character matches it; one with an ordinary space does not.
            _Extract.Add("Unapproved\u00a0Variation Margin", "UNAPPROVEDVARMARGINEXTRACT");
            _Extract.Add("Unsettled Transactions", "UNSETTLEDTRANSACTIONSEXTRACT");
            _Extract.Add("Voluntary CA Election", "VOLCAELECTIONEXTRACT");
            _Extract.Add("Working Trial Balance", "WORKINGTRIALBALANCEEXTRACT");
            _Extract.Add("Warehouse Cash Activity", "WRHSCASHACTIVITYEXTRACT");
            _Extract.Add("Warehouse Close Lot", "WRHSCLOSELOTEXTRACT");
            _Extract.Add("Warehouse Custody Activity", "WRHSCSTDACTIVITYEXTRACT");
            _Extract.Add("Warehouse Custody Balance", "WRHSCSTDBALANCEEXTRACT");
            _Extract.Add("Warehouse Disclosure Status", "WRHSDISCLOSURESTATUSEXTRACT");
            _Extract.Add("Warehouse NAV", "WRHSNAVEXTRACT");
            _Extract.Add("Warehouse NAV Month End", "WRHSNAVMONTHENDEXTRACT");
            _Extract.Add("Warehouse Open Lot", "WRHSOPENLOTEXTRACT");
            _Extract.Add("Warehouse Pending Trade", "WRHSPENDINGTRADESEXTRACT");
            _Extract.Add("Warehouse Performance", "WRHSPERFORMANCEEXTRACT");
            _Extract.Add("Warehouse Position", "WRHSPOSITIONEXTRACT");
            _Extract.Add("Warehouse Trade", "WRHSTRADEEXTRACT");
            _Extract.Add("Warehouse Wash Sale Trade", "WRHSWASHSALETRADEEXTRACT");
            _Extract.Add("Yield Curve", "YIELDCURVEEXTRACT");
            _Extract.Add("Client Communication", "CLIENTCOMMEXTRACT");
            _Extract.Add("Accounting Trade", "ACCOUNTINGTRADEEXTRACT");
            _Extract.Add("Warehouse Broker Trade Quote", "WRHSBROKTRDQUOTEEXTRACT");
            _Extract.Add("Warehouse General Ledger Balances", "WRHSGLDETAILPOSTINGEXTRACT");
            _Extract.Add("Warehouse NAV Multi", "WRHSNAVMULTIEXTRACT");
            _Extract.Add("Accounting GL Activity", "GLACTIVITYEXTRACT");
            _Extract.Add("Warehouse Cash Flow Projection", "WRHSCASHFLOWPROJEXTRACT");
            _Extract.Add("Month End Date Rule", "RULEMONTHENDDATEEXTRACT");
            _Extract.Add("PRI", "ISSUEPRICEEXTRACT,ISSUEEXCHANGEPRICEEXTRACT");
            _Extract.Add("FXG", "ISSUEFXRATEEXTRACT");
            _Extract.Add("CPA", "VOLCAELECTIONEXTRACT");
            _Extract.Add("IIF", "ISSUERORGEXTRACT,ISSUERRELEXTRACT");
            // Most values are the key in capitals between underscores, but some are not: "Issuer"
            // gives "_ISSUERMI_" and "EntityBenchmarkAssignment" gives "_BENCHMARKASSIGNMENT_".
            // The feed type therefore cannot be derived from the name and must come from this
            // table. Every value in the table is distinct, so the reverse scan in
            // FeedTypeToObjectName finds exactly one key for each value. Keep it that way when
            // adding entries.
            _DeleteAndLoad.Add("EntityList", "_ENTITYLIST_");
            _DeleteAndLoad.Add("EntityToList", "_ENTITYTOLIST_");
            _DeleteAndLoad.Add("EntitiesInList", "_ENTITIESINLIST_");
            _DeleteAndLoad.Add("EntityComposite", "_ENTITYCOMPOSITE_");
            _DeleteAndLoad.Add("EntityToComposite", "_ENTITYTOCOMPOSITE_");
            _DeleteAndLoad.Add("CompositeEntityList", "_COMPOSITEENTITYLIST_");
            _DeleteAndLoad.Add("EntityBankRelationship", "_ENTITYBANKRELATIONSHIP_");
            _DeleteAndLoad.Add("EntityAccountingBasis", "_ENTITYACCOUNTINGBASIS_");
            _DeleteAndLoad.Add("EntityXREF", "_ENTITYXREF_");
            _DeleteAndLoad.Add("GenericEntity", "_GENERICENTITY_");
            _DeleteAndLoad.Add("EntityManager", "_ENTITYMANAGER_");
            _DeleteAndLoad.Add("EntityManagerRelationship", "_ENTITYMANAGERRELATIONSHIP_");
            _DeleteAndLoad.Add("EntityIdentifiers", "_ENTITYIDENTIFIERS_");
            _DeleteAndLoad.Add("EntityAccountingPeriods", "_ENTITYACCOUNTINGPERIODS_");
            _DeleteAndLoad.Add("GIPSDisclosures", "_GIPSDISCLOSURES_");
            _DeleteAndLoad.Add("GIPSComposite", "_GIPSCOMPOSITE_");
            _DeleteAndLoad.Add("EntityBenchmarkAssignment", "_BENCHMARKASSIGNMENT_");
            _DeleteAndLoad.Add("MonthEndDateRule", "_MONTHENDDATERULE_");
            _DeleteAndLoad.Add("EarnThruRule", "_EARNTHRURULE_");
            _DeleteAndLoad.Add("ContractualCashSettlementRule", "_CONTRACTUALCASHSETTLEMENTRULE_");
            _DeleteAndLoad.Add("ContractCashRule", "_CONTRACTCASHRULE_");
            _DeleteAndLoad.Add("BasisProcessingRule", "_BASISPROCESSINGRULE_");
            _DeleteAndLoad.Add("BackupWithholdingRule", "_BACKUPWITHHOLDINGRULE_");
            _DeleteAndLoad.Add("AmortizationScheduleRule", "_AMORTIZATIONSCHEDULERULE_");
            _DeleteAndLoad.Add("AccountingRule", "_ACCOUNTINGRULE_");
            _DeleteAndLoad.Add("PrimaryMixedCostBasisRule", "_PRIMARYMIXEDCOSTBASISRULE_");
            _DeleteAndLoad.Add("WarehouseOpenLot", "_WAREHOUSEOPENLOT_");
            _DeleteAndLoad.Add("WarehouseOpenLotXMLDBAPI", "_WAREHOUSEOPENLOTXMLDBAPI_");
            _DeleteAndLoad.Add("WarehouseCloseLot", "_WAREHOUSECLOSELOT_");
            _DeleteAndLoad.Add("WarehousePosition", "_WAREHOUSEPOSITION_");
            _DeleteAndLoad.Add("WarehousePositionXMLDBAPI", "_WAREHOUSEPOSITIONXMLDBAPI_");
            _DeleteAndLoad.Add("WarehouseTrade", "_WAREHOUSETRADE_");
            _DeleteAndLoad.Add("WarehouseTradeCharges", "_WAREHOUSETRADECHARGES_");
            _DeleteAndLoad.Add("WarehouseCashActivity", "_WAREHOUSECASHACTIVITY_");
            _DeleteAndLoad.Add("WarehousePerformance", "_WAREHOUSEPERFORMANCE_");
            _DeleteAndLoad.Add("WarehouseGLBalances", "_WAREHOUSEGLBALANCES_");
            _DeleteAndLoad.Add("WarehouseNAV", "_WAREHOUSENAV_");
            _DeleteAndLoad.Add("WarehouseNAVMulti", "_WAREHOUSENAVMULTI_");
            _DeleteAndLoad.Add("WarehousePendingTrade", "_WAREHOUSEPENDINGTRADE_");
            _DeleteAndLoad.Add("WarehouseBrokerTradeQuote", "_WAREHOUSEBROKERTRADEQUOTE_");
            _DeleteAndLoad.Add("WarehouseCashFlowProjection", "_WAREHOUSECASHFLOWPROJECTION_");
            _DeleteAndLoad.Add("TradeQuotes", "_TRADEQUOTES_");
            _DeleteAndLoad.Add("WarehouseTradeXREF", "_WAREHOUSETRADEXREFERENCE_");
            _DeleteAndLoad.Add("CustodyRestrictionActivity", "_CUSTODYRESTRICTIONACTIVITY_");
            _DeleteAndLoad.Add("CustodyRestrictionBalance", "_CUSTODYRESTRICTIONBALANCE_");
            _DeleteAndLoad.Add("Issuer", "_ISSUERMI_");
            _DeleteAndLoad.Add("IssuerOrganization", "_ISSUERORGANIZATION_");
            _DeleteAndLoad.Add("IssuerRole", "_ISSUERROLE_");
            _DeleteAndLoad.Add("IssuerRelationship", "_ISSUERRELATIONSHIP_");
            _DeleteAndLoad.Add("IssuerRating", "_ISSUERRATING_");
            _DeleteAndLoad.Add("RoleModel", "_ROLEMODEL_");
            _DeleteAndLoad.Add("IssuerXref", "_ISSUERXREF_");
            _DeleteAndLoad.Add("CodeValue", "_CODEVALUE_");
            _DeleteAndLoad.Add("CodeCategory", "_CODECATEGORY_");
            _DeleteAndLoad.Add("CodeTranslation", "_CODETRANSLATION_");
            _DeleteAndLoad.Add("Calendar", "_CALENDAR_");
            _DeleteAndLoad.Add("CalendarHoliday", "_CALENDARHOLIDAY_");
            _DeleteAndLoad.Add("CalendarBusinessDates", "_CALENDARBUSINESSDATES_");
            _DeleteAndLoad.Add("ErrorDefinition", "_ERRORDEFINITION_");
            _DeleteAndLoad.Add("YieldCurve", "_YIELDCURVE_");
            _DeleteAndLoad.Add("RunTimeStamps", "_RUNTIMESTAMPS_");
            _DeleteAndLoad.Add("IssueAnalytic", "_ISSUEANALYTIC_");
            _DeleteAndLoad.Add("IssueFxRate", "_ISSUEFXRATE_");
            _DeleteAndLoad.Add("IssuePcPrice", "_ISSUEPCPRICE_");
            _DeleteAndLoad.Add("IssuePrice", "_ISSUEPRICE_");
            _DeleteAndLoad.Add("IssueVariableRate", "_ISSUEVARIABLERATE_");
            _DeleteAndLoad.Add("IssueFxPcRate", "_ISSUEFXPCRATE_");
            _DeleteAndLoad.Add("GenericIssueAnalytic", "_GENERICISSUEANALYTIC_");
            _DeleteAndLoad.Add("ExchangePrice", "_EXCHANGEPRICE_");
            _DeleteAndLoad.Add("Schedule", "_SCHEDULE_");
            _DeleteAndLoad.Add("Rating", "_RATING_");
            _DeleteAndLoad.Add("VendorCashFlow", "_VENDORCASHFLOW_");
            _DeleteAndLoad.Add("SecurityNotes", "_SECURITYNOTES_");
            _DeleteAndLoad.Add("Factor", "_FACTOR_");
            _DeleteAndLoad.Add("ModelPrice", "_MODELPRICE_");
            _DeleteAndLoad.Add("SMFIdentifiers", "_SMFIDENTIFIERS_");
            _DeleteAndLoad.Add("TimeSeries", "_TIMESERIES_");
            _DeleteAndLoad.Add("SMFIdentifier", "_SMFIDENTIFIER_");
            _DeleteAndLoad.Add("UnderlyingSMF", "_UNDERLYINGSMF_");
            _DeleteAndLoad.Add("RecoveryRate", "_RECOVERYRATE_");
            _DeleteAndLoad.Add("EarningsTimePeriodModel", "_EARNINGSTIMEPERIODMODEL_");
            _DeleteAndLoad.Add("Client", "_CLIENT_");
            _DeleteAndLoad.Add("ClientCommunication", "_CLIENTCOMMUNICATION_");
            _DeleteAndLoad.Add("GenericCA", "_GENERICCA_");
            _DeleteAndLoad.Add("VoluntaryCAElection", "_VOLUNTARYCAELECTION_");
            _DeleteAndLoad.Add("MandatoryCAExclusion", "_MANDATORYCAEXCLUSION_");
            _DeleteAndLoad.Add("CostBasisAdjustment", "_COSTBASISADJUSTMENT_");
            _DeleteAndLoad.Add("AccountingTrade", "_ACCOUNTINGTRADE_");
            _DeleteAndLoad.Add("AccountingCash", "_ACCOUNTINGCASH_");
            _DeleteAndLoad.Add("AccountingAssetCash", "_ACCOUNTINGASSETCASH_");
            _DeleteAndLoad.Add("AccountingReclaimCash", "_ACCOUNTINGRECLAIMCASH_");
            _DeleteAndLoad.Add("MultipleLegAccountingTrade", "_MULTIPLELEGACCOUNTINGTRADE_");
            _DeleteAndLoad.Add("GeneralLedgerActivity", "_GENERALLEDGERACTIVITY_");
            _DeleteAndLoad.Add("TradedCashActivity", "_TRADEDCASHACTIVITY_");
            _DeleteAndLoad.Add("CashProjections", "_CASHPROJECTIONS_");
            _DeleteAndLoad.Add("GenericSMFMI", "_GENERICSMFMI_");
            _DeleteAndLoad.Add("GenericSMF", "_GENERICSMF_");
            _DeleteAndLoad.Add("MultilegSMF", "_MULTILEGSMF_");
            _DeleteAndLoad.Add("FinancialEvent", "_FINANCIALEVENT_");
            // The keys are codes from the identity entries of _ExtractFeedToFeed. The values are
            // workflow names, returned as they are written here.
            _ExtractFeedToImportServiceWorkflow.Add("ENTITYEXTRACT", "eagle_wrf_csv_entity_generic");
            _ExtractFeedToImportServiceWorkflow.Add("ISSUEFXRATEEXTRACT", "eagle_wrf_csv_issue_fx_rate");
            _ExtractFeedToImportServiceWorkflow.Add("ISSUEPRICEEXTRACT", "eagle_wrf_csv_issue_price");
            _ExtractFeedToImportServiceWorkflow.Add("SMFEXTRACT", "eagle_wrf_csv_smf_generic");
            _ExtractFeedToImportServiceWorkflow.Add("WRHSCASHACTIVITYEXTRACT", "eagle_wrf_csv_wh_cash_activity");
            _ExtractFeedToImportServiceWorkflow.Add("WRHSCASHFLOWPROJEXTRACT", "eagle_wrf_csv_wh_cash_flow_projection");
            _ExtractFeedToImportServiceWorkflow.Add("WRHSCLOSELOTEXTRACT", "eagle_wrf_csv_wh_close_lot");
            _ExtractFeedToImportServiceWorkflow.Add("WRHSNAVEXTRACT", "eagle_wrf_csv_warehouse_nav");
            _ExtractFeedToImportServiceWorkflow.Add("WRHSNAVMONTHENDEXTRACT", "eagle_wrf_csv_wh_nav_month_end");
            _ExtractFeedToImportServiceWorkflow.Add("WRHSOPENLOTEXTRACT", "eagle_wrf_csv_warehouse_openlot");
            _ExtractFeedToImportServiceWorkflow.Add("WRHSPERFORMANCEEXTRACT", "eagle_wrf_csv_benchmark_returns");
            _ExtractFeedToImportServiceWorkflow.Add("WRHSPOSITIONEXTRACT", "eagle_wrf_csv_position_generic");
            _ExtractFeedToImportServiceWorkflow.Add("WRHSTRADEEXTRACT", "eagle_wrf_csv_wh_trade");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Turns an object name into the feed type for a test-case action. Extract returns the name
    /// unchanged. Delete looks the name up in _DeleteAndLoad, so ("EntityToList", Delete) gives
    /// "_ENTITYTOLIST_". Every other action, Load included, matches neither arm and returns
    /// string.Empty.
    /// </summary>
    public static string ObjectNameToFeedType(string objectName, ActionType actionType)
    {
        // The empty-string start is the result only for actions outside the switch. Both arms
        // overwrite it.
        string value = string.Empty;
        switch (actionType)
        {
            // Extract needs no table, because an extract code serves as its own object name, just
            // as the identity entries in _ExtractFeedToFeed do.
            case ActionType.Extract:
                value = objectName;
                break;
            case ActionType.Delete:
                // On a miss, TryGetValue sets value to null and replaces the empty-string start,
                // so an unknown name such as "Foo" returns null, not "". The default comparer is
                // case-sensitive, so "entitylist" misses as well. A null objectName makes
                // SortedDictionary throw ArgumentNullException.
                _DeleteAndLoad.TryGetValue(objectName, out value);
                break;
        }

        return value;
    }

    /// <summary>
    /// Does the same mapping as the ActionType overload, for GenerateActionType. Load and any other
    /// value return string.Empty, and a Delete miss returns null.
    /// </summary>
    public static string ObjectNameToFeedType(string objectName, GenerateActionType actionType)
    {
        string value = string.Empty;
        switch (actionType)
        {
            // ExtractCM falls into the Extract arm by stacked case labels, so it also returns the
            // name unchanged.
            case GenerateActionType.Extract:
            case GenerateActionType.ExtractCM:
                value = objectName;
                break;
            case GenerateActionType.Delete:
                // Uses the same lookup as the other overload: an unknown name gives null and a
                // null name throws.
                _DeleteAndLoad.TryGetValue(objectName, out value);
                break;
        }

        return value;
    }

    /// <summary>
    /// Reverses ObjectNameToFeedType. Extract returns the feed type unchanged. Delete and Load both
    /// search _DeleteAndLoad for the pair whose value equals feedType and return that pair's key.
    /// Load is mapped here even though the forward method returns string.Empty for it.
    /// </summary>
    public static string FeedTypeToObjectName(string feedType, ActionType actionType)
    {
        // This local only feeds the default arm, for actions that are neither Extract, Delete nor
        // Load.
        string empty = string.Empty;
        // The scan walks the pairs in key order and compares values with ordinal, case-sensitive
        // ==, so each call is one pass over the table. Example: "_ISSUERMI_" with Load returns
        // "Issuer". If nothing matches, FirstOrDefault yields a default KeyValuePair whose Key is
        // null, so an unknown feed type returns null. A null feedType matches no value and also
        // returns null instead of throwing.
        return actionType switch
        {
            ActionType.Extract => feedType,
            ActionType.Delete or ActionType.Load => _DeleteAndLoad.FirstOrDefault((KeyValuePair<string, string> x) => x.Value == feedType).Key,
            _ => empty,
        };
    }

    /// <summary>
    /// Is the GenerateActionType twin of the method above. ExtractCM returns the feed type
    /// unchanged, like Extract. The Delete and Load scan, and its null result on a miss, are the
    /// same as in the other overload.
    /// </summary>
    public static string FeedTypeToObjectName(string feedType, GenerateActionType actionType)
    {
        string empty = string.Empty;
        // As in the overload above, null from this expression means a missing feed type, while
        // string.Empty means an action with no mapping.
        return actionType switch
        {
            GenerateActionType.Extract or GenerateActionType.ExtractCM => feedType,
            GenerateActionType.Delete or GenerateActionType.Load => _DeleteAndLoad.FirstOrDefault((KeyValuePair<string, string> x) => x.Value == feedType).Key,
            _ => empty,
        };
    }

    /// <summary>
    /// Returns the import service workflow paired with an extract feed code in
    /// _ExtractFeedToImportServiceWorkflow. "WRHSTRADEEXTRACT", for example, returns its workflow
    /// name from the table above.
    /// </summary>
    public static string FeedTypeToImportServiceWorkflow(string feedType)
    {
        // Only the 13 listed codes hit. Any other code, including the four short keys such as
        // "PRI", leaves value null and returns null. A null feedType throws ArgumentNullException
        // from the lookup.
        _ExtractFeedToImportServiceWorkflow.TryGetValue(feedType, out var value);
        return value;
    }

    /// <summary>
    /// Builds the choice list of feed types for an action. Extract lists the keys of
    /// _ExtractFeedToFeed, which include the four short comma-mapped keys. Delete and Load list the
    /// object names of _DeleteAndLoad, not its feed-type values. Any other action gets a new empty
    /// list. ToList copies the keys on every call, so a caller can edit the returned list without
    /// changing the tables.
    /// </summary>
    public static List<string> GetFeedTypesList(Swagger swagger, ActionType actionType)
    {
        // With no Swagger, the keys come back in the dictionary's own sorted order. With one,
        // Union adds the feed types from ListFeedTypes and drops repeats using ordinal,
        // case-sensitive equality, so "SMFEXTRACT" from both sources appears once but "smfextract"
        // stays as a separate entry. The orderby then sorts the merged set with the default string
        // comparer. Example: keys {"FXG","PRI"} merged with {"ABC","PRI"} give
        // ["ABC","FXG","PRI"].
        return actionType switch
        {
            ActionType.Extract => ((swagger == null) ? _ExtractFeedToFeed.Keys.ToList() : ((from feedType in _ExtractFeedToFeed.Keys.Union(swagger.ListFeedTypes())
                                                                                            orderby feedType
                                                                                            select feedType).ToList())),
            ActionType.Delete or ActionType.Load => _DeleteAndLoad.Keys.ToList(),
            _ => new List<string>(),
        };
    }

    /// <summary>
    /// Is the GenerateActionType twin of the method above, and ExtractCM gets the same extract list
    /// as Extract. Keep both overloads in step whenever a table or the Swagger merge changes.
    /// </summary>
    public static List<string> GetFeedTypesList(Swagger swagger, GenerateActionType actionType)
    {
        // Delete and Load return object-name keys here, not feed types. For Delete,
        // ObjectNameToFeedType turns a chosen entry into its underscore-wrapped feed type. For
        // Load, that method returns string.Empty.
        return actionType switch
        {
            GenerateActionType.Extract or GenerateActionType.ExtractCM => ((swagger == null) ? _ExtractFeedToFeed.Keys.ToList() : ((from feedType in _ExtractFeedToFeed.Keys.Union(swagger.ListFeedTypes())
                                                                                                                                      orderby feedType
                                                                                                                                      select feedType).ToList())),
            GenerateActionType.Delete or GenerateActionType.Load => _DeleteAndLoad.Keys.ToList(),
            _ => new List<string>(),
        };
    }
}
