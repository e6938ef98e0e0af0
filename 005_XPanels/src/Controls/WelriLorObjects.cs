/*
 * Supplies fixed catalogues of panel descriptor strings grouped by object kind; each descriptor is
 * a schema prefix and a panel name followed by ampersand-separated key=value parameters.
 * getPanelList is the only public entry: it switches on a WelriLorBase value to one of seven
 * private list builders, or to GetAllList for ALL and any other value, which joins all seven
 * groups in a fixed order. Each builder returns a newly allocated array, so the optional
 * case-insensitive, culture-aware sort that getPanelList does in place never alters what later
 * calls return. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using XSpreadSheet.Tests;

namespace XPanels.Controls
{
  /// <summary>
  /// WelriLor API used copy pointers to WelriLor Grammar.
  /// WelriLor Grammar provide basic syntex (grammar) for documents based on WelriLor (e.g. panel, Excel file, etc).
  /// </summary>

  #region Грамматика WelriLor-пэнэлей
  public static class WelriLorObjects
  {
    // Перечисление типа объекта
    public enum WelriLorBase
    {
      /// <summary>
      /// Selects entityList, 17 descriptors whose parameters name the entity transaction type, an
      /// s_entityObject key and the transform-entity-2.xsl stylesheet.
      /// </summary>
      ENTITY,
      /// <summary>
      /// Selects warehouseList, 16 descriptors keyed by s_warehouseObject and paired with
      /// transform-wh-2.xsl.
      /// </summary>
      WAREHOUSE,
      /// <summary>
      /// Selects smfList, which holds a single GenericSMF descriptor sharing the reference
      /// transaction type and transform-smf-2.xsl with REFERENCE and CORPORATEACTIONS.
      /// </summary>
      SMF,
      /// <summary>
      /// Selects referenceList, the largest group with 39 descriptors keyed by s_referenceObject.
      /// </summary>
      REFERENCE,
      /// <summary>
      /// Selects corporateActionsList, three descriptors using the same s_referenceObject key and
      /// stylesheet as the reference group, set apart only by this grouping.
      /// </summary>
      CORPORATEACTIONS,
      /// <summary>
      /// Selects accountingList, 23 descriptors keyed by s_accountingObject and paired with
      /// transform-acc-2.xsl.
      /// </summary>
      ACCOUNTING,
      /// <summary>
      /// Selects controlMessagesList, seven descriptors that carry neither an xslt parameter nor an
      /// object key.
      /// </summary>
      CONTROLMESSAGES,
      /// <summary>
      /// Served by the default branch of getPanelList, which merges all seven groups into 106
      /// descriptors; it has no list method of its own.
      /// </summary>
      ALL
    }

    /// <summary>
    /// Returns the panel descriptors of the given object type as a string list, optionally sorted.
    /// </summary>
    public static string[] getPanelList(WelriLorBase baseObject, bool isSort = true)
    {
      // Filled by exactly one branch below; each branch stores a freshly built array that this
      // method may then reorder in place.
      string[] panelList = null;
      // Exactly one builder runs per call; the order of the cases does not matter because each
      // matches a single enum value.
      switch (baseObject)
      {
        case WelriLorBase.ENTITY:
          panelList = entityList();
          break;
        case WelriLorBase.WAREHOUSE:
          panelList = warehouseList();
          break;
        case WelriLorBase.SMF:
          panelList = smfList();
          break;
        case WelriLorBase.REFERENCE:
          panelList = referenceList();
          break;
        case WelriLorBase.CORPORATEACTIONS:
          panelList = corporateActionsList();
          break;
        case WelriLorBase.ACCOUNTING:
          panelList = accountingList();
          break;
        case WelriLorBase.CONTROLMESSAGES:
          panelList = controlMessagesList();
          break;
        // Catches ALL and also any integer cast to WelriLorBase that names no member, such as
        // (WelriLorBase)42, so an unknown value yields every descriptor instead of failing.
        default:
          panelList = GetAllList();
          break;
      }

      // Sorting is skipped when isSort is false, which keeps each group in its declared order, and
      // for null or empty arrays. The comparison uses the thread's current culture and ignores
      // case: in referenceList, GenericIssueAnalytic sorts before GIPSComposite because 'e' comes
      // before 'i', whereas an ordinal comparison would put GIPSComposite first since 'I' has a
      // lower code than 'e'. All descriptors share the same leading schema prefix, so the panel
      // name after it decides the order.
      if (isSort && panelList != null && panelList.Length > 0)
        Array.Sort(panelList, (x, y) => String.Compare(x, y, StringComparison.CurrentCultureIgnoreCase));
      // Returns the same array the builder produced, possibly reordered; each caller gets its own
      // array because the builders allocate a new one on every call.
      return panelList;
    }

    /// <summary>
    /// Builds the ALL result by appending the seven groups in a fixed order: entity, warehouse,
    /// smf, reference, corporate actions, accounting, control messages. With isSort false that
    /// order reaches the caller unchanged, so the first entry is EntityList and the last is
    /// TaskAcknowledgement.
    /// </summary>
    private static string[] GetAllList()
    {
      // A List grows as each group is added, so group sizes need not be known here; the total is
      // 17+16+1+39+3+23+7 = 106.
      var r = new List<string>();
      r.AddRange(entityList());
      r.AddRange(warehouseList());
      r.AddRange(smfList());
      r.AddRange(referenceList());
      r.AddRange(corporateActionsList());
      r.AddRange(accountingList());
      r.AddRange(controlMessagesList());

      // ToArray copies the list into a new array of exactly 106 elements, which getPanelList may
      // then sort in place.
      return r.ToArray();
    }

    /// <summary>
    /// Each call allocates a new 17-element array from the initializer, so sorting the returned
    /// array never affects later calls.
    /// </summary>
    private static string[] entityList()
    {
      // Each descriptor is the schema prefix, a colon, the panel name, a colon, then
      // ampersand-separated parameters: gettype carries a type URI, s_entityObject the panel's
      // object key, schema repeats the prefix and xslt names transform-entity-2.xsl. In most
      // entries the object key is the panel name with a lowercase first letter; for example,
      // EntityXref maps to entityXref.
      string[] r = {
      "WelriLor-2-0:EntityList:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entityList&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:EntityToList:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entityToList&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:EntityComposite:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entityComposite&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:EntityToComposite:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entityToComposite&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:EntityBankRelationship:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entityBankRelationship&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:EntityAccountingBasis:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entityAccountingBasis&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:EntityManagerRelationship:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entityManagerRelationship&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:GenericEntity:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=genericEntity&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:EntityXref:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entityXref&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:EntityIdentifiers:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entityIdentifiers&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:EntityManager:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entityManager&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:CompositeEntityList:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=compositeEntityList&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:EntityTransactionMessage:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entitiesInList&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:Entity:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransactionMessage&s_entityObject=entity&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:EntityPeerGroupRanking:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entityPeerGroupRanking&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:EntityAnalytic:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entityAnalytic&schema=WelriLor-2-0&xslt=transform-entity-2.xsl",
      "WelriLor-2-0:EntityAccountingPeriods:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:EntityTransaction&s_entityObject=entityAccountingPeriods&schema=WelriLor-2-0&xslt=transform-entity-2.xsl"};
      // Returned as declared; any ordering is applied later by getPanelList.
      return r;
    }

    /// <summary>
    /// Builds the 16 warehouse descriptors, again as a new array on each call.
    /// </summary>
    private static string[] warehouseList()
    {
      // Same layout as entityList, but gettype names the warehouse transaction type, the object
      // key is passed as s_warehouseObject and the stylesheet is transform-wh-2.xsl. WarehouseNAV,
      // WarehouseNAVMulti and WarehouseNAVMonthEnd are separate panels with distinct keys.
      string[] r = {
      "WelriLor-2-0:WarehouseOpenLot:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehouseOpenLot&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:WarehouseCloseLot:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehouseCloseLot&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:WarehousePosition:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehousePosition&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:WarehouseTrade:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehouseTrade&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:WarehouseTradeCharges:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehouseTradeCharges&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:WarehouseCashActivity:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehouseCashActivity&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:WarehousePerformance:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehousePerformance&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:WarehouseNAV:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehouseNAV&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:WarehousePendingTrade:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehousePendingTrade&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:CustodyRestrictionActivity:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=custodyRestrictionActivity&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:CustodyRestrictionBalance:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=custodyRestrictionBalance&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:WarehouseBrokerTradeQuote:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehouseBrokerTradeQuote&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:WarehouseCashFlowProjection:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehouseCashFlowProjection&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:WarehouseGLBalances:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehouseGLBalances&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:WarehouseNAVMulti:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehouseNAVMulti&schema=WelriLor-2-0&xslt=transform-wh-2.xsl",
      "WelriLor-2-0:WarehouseNAVMonthEnd:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:WarehouseTransaction&s_warehouseObject=warehouseNAVMonthEnd&schema=WelriLor-2-0&xslt=transform-wh-2.xsl"};
      // Returned unsorted; getPanelList decides whether to reorder it.
      return r;
    }

    /// <summary>
    /// Holds one descriptor, so sorting it in getPanelList leaves it unchanged.
    /// </summary>
    private static string[] smfList()
    {
      // GenericSMF uses the reference transaction type, the s_referenceObject key and
      // transform-smf-2.xsl, the same parameter names as referenceList and corporateActionsList.
      string[] r = {
      "WelriLor-2-0:GenericSMF:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=genericSMF&schema=WelriLor-2-0&xslt=transform-smf-2.xsl" };
      return r;
    }

    /// <summary>
    /// Builds the 39 reference descriptors, the largest group and the bulk of the 106 returned for
    /// ALL.
    /// </summary>
    private static string[] referenceList()
    {
      // Every entry pairs the reference transaction type with s_referenceObject and
      // transform-smf-2.xsl. Object keys keep a lowercase first letter even where the name begins
      // with an acronym, so SMFIdentifier maps to sMFIdentifier and GIPSComposite to
      // gIPSComposite.
      string[] r = {
      "WelriLor-2-0:HoldingSMFs:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=holdingSMFs&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:IssueAnalytic:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=issueAnalytic&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:AnalyticEquity:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=analyticEquity&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:AnalyticFI:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=analyticFI&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:ClientCommunication:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=clientCommunication&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:IssueFxRate:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=issueFxRate&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:IssueFxPcRate:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=issueFxPcRate&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:IssuePcPrice:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=issuePcPrice&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:IssuePrice:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=issuePrice&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:IssueVariableRate:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=issueVariableRate&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:Rating:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=rating&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:IssuerRating:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=issuerRating&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:Schedule:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=schedule&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:CodeValue:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=codeValue&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:CodeCategory:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=codeCategory&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:CodeTranslation:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=codeTranslation&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:ExchangePrice:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=exchangePrice&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:BenchmarkAssignment:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=benchmarkAssignment&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:Calendar:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=calendar&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:CalendarHoliday:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=calendarHoliday&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:GenericIssueAnalytic:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=genericIssueAnalytic&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:GIPSDisclosures:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=gIPSDisclosures&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:GIPSComposite:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=gIPSComposite&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:TimeSeries:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=timeSeries&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:Issuer:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=issuer&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:IssuerOrganization:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=issuerOrganization&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:IssuerRole:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=issuerRole&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:IssuerRelationship:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=issuerRelationship&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:VendorCashFlow:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=vendorCashFlow&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:SecurityNotes:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=securityNotes&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:Factor:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=factor&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:TradeQuotes:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=tradeQuotes&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:SMFIdentifier:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=sMFIdentifier&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:SMFIdentifiers:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=sMFIdentifiers&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:ErrorDefinition:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=errorDefinition&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:YieldCurve:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=yieldCurve&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:Client:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=client&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:CalendarBusinessDates:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=calendarBusinessDates&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:IssuerEntityRelationship:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=issuerEntityRelationship&schema=WelriLor-2-0&xslt=transform-smf-2.xsl"};
      // Returned as declared, and the entries are not in alphabetical order (HoldingSMFs precedes
      // AnalyticEquity) until getPanelList sorts them.
      return r;
    }

    /// <summary>
    /// Builds the three corporate-action descriptors as a new array on each call.
    /// </summary>
    private static string[] corporateActionsList()
    {
      // These share the reference transaction type, the s_referenceObject key and
      // transform-smf-2.xsl with referenceList. Only their grouping under CORPORATEACTIONS sets
      // them apart, so GenericCA, VoluntaryCAElection and MandatoryCAExclusion are not returned
      // for REFERENCE.
      string[] r = {
      "WelriLor-2-0:GenericCA:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=genericCA&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:VoluntaryCAElection:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=voluntaryCAElection&schema=WelriLor-2-0&xslt=transform-smf-2.xsl",
      "WelriLor-2-0:MandatoryCAExclusion:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=mandatoryCAExclusion&schema=WelriLor-2-0&xslt=transform-smf-2.xsl"};
      return r;
    }

    /// <summary>
    /// Builds the 23 accounting descriptors as a new array on each call.
    /// </summary>
    private static string[] accountingList()
    {
      // Each entry names the accounting transaction type, passes its key as s_accountingObject and
      // uses transform-acc-2.xsl. The key is the panel name with a lowercase first letter, as in
      // TrialBalance to trialBalance and AccountingNAVforNASDAQ to accountingNAVforNASDAQ.
      string[] r = {
      "WelriLor-2-0:CashProjections:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=cashProjections&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:AccountingTrade:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=accountingTrade&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:GeneralLedgerActivity:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=generalLedgerActivity&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:AccountingCash:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=accountingCash&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:AccountingAssetCash:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=accountingAssetCash&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:AccountingReclaimCash:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=accountingReclaimCash&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:TradedCashActivity:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=tradedCashActivity&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:CostBasisAdjustment:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=costBasisAdjustment&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:MultipleLegAccountingTrade:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=multipleLegAccountingTrade&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:Impairments:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=impairments&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:SettledCashActivity:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=settledCashActivity&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:SubscribeRedeem:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=subscribeRedeem&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:DailyYieldMillRate:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=dailyYieldMillRate&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:AccountingCashJournal:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=accountingCashJournal&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:UnsettledTransactions:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=unsettledTransactions&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:RealizedGainLoss:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=realizedGainLoss&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:DistributionActivity:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=distributionActivity&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:TrialBalance:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=trialBalance&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:WorkingTrialBalance:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=workingTrialBalance&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:UnapprovedVariationMargin:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=unapprovedVariationMargin&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:AccountingIntradayNAV:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=accountingIntradayNAV&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:AccountingNAVforNASDAQ:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=accountingNAVforNASDAQ&schema=WelriLor-2-0&xslt=transform-acc-2.xsl",
      "WelriLor-2-0:ConsolidatedEarnedIncome:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:AccountingTransaction&s_accountingObject=consolidatedEarnedIncome&schema=WelriLor-2-0&xslt=transform-acc-2.xsl"};
      return r;
    }

    /// <summary>
    /// Builds the seven control-message descriptors; unlike the other groups, none of them carries
    /// an xslt stylesheet or an object-key parameter.
    /// </summary>
    private static string[] controlMessagesList()
    {
      // Two forms appear here. Three entries (Acknowledgement, Exception, RequestTaskStatus) use
      // getfile with a filefolder parameter to name a message file and its folder, and four
      // (CorrectableRequestMessage, NonCorrectableRequestMessage, RunTaskRequest,
      // TaskAcknowledgement) use gettype with only a schema parameter, so a descriptor is not
      // guaranteed to contain gettype or xslt.
      string[] r = {
      "WelriLor-2-0:Acknowledgement:getfile=msg_acknowledgement.xml&filefolder=/welrilor-2/examples/&schema=WelriLor-2-0",
      "WelriLor-2-0:Exception:getfile=msg_exception.xml&filefolder=/welrilor-2/examples/&schema=WelriLor-2-0",
      "WelriLor-2-0:CorrectableRequestMessage:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:CorrectableRequestMessage&schema=WelriLor-2-0",
      "WelriLor-2-0:NonCorrectableRequestMessage:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:NonCorrectableRequestMessage&schema=WelriLor-2-0",
      "WelriLor-2-0:RequestTaskStatus:getfile=msg_requestTaskStatus.xml&filefolder=/welrilor-2/examples/&schema=WelriLor-2-0",
      "WelriLor-2-0:RunTaskRequest:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:RunTaskRequest&schema=WelriLor-2-0",
      "WelriLor-2-0:TaskAcknowledgement:gettype=http://www.eagleinvsys.com/2011/WelriLor-2-0:TaskAcknowledgement&schema=WelriLor-2-0"};
      // Appended last by GetAllList, so with sorting off these seven close the ALL list.
      return r;
    }

  }
  #endregion
}
