/*
 * Reads a line-based mismatch profile, where each line that starts with "{" is one JSON entry,
 * into ProfileEntry objects. Those entries sit in a MismatchesProfile dictionary keyed by their
 * own equality, so a later equal entry replaces an earlier one. Comment text is not stored in a
 * Comment itself: it lives in per-file current and prior CommentsLibrary entries and is referenced
 * by integer ID. Creating a Comment registers a reference there, and replacing or dropping entries
 * removes it. ToString writes the same one-line JSON format back, grouped under ";fileName" header
 * lines that the reader skips.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace RegressionTool
{
  /// <summary>
  /// Owns a single Profile. Every Parse call adds to that same profile, so entries from several
  /// inputs accumulate and equal entries overwrite one another.
  /// </summary>
  public class MismatchesProfileParser
  {
    /// <summary>
    /// Names are written in lower case and read back by upper-casing. Cell CRITICAL_ISSUE is
    /// written as "error" and COMPARISON_CONFIGURATION as "comparisonConfiguration";
    /// getProfileEntry maps both back.
    /// </summary>
    public enum EntryType { CRITICAL_ISSUE, NOT_REVIEWED, TRIAGE, KNOWN_ISSUE, RESOLVED, IGNORE, COMPARISON_CONFIGURATION, PREEXISTING_ERROR };
    public enum TargetType { CELL, ROW };
    public enum NamePathType { NAME, PATH };
    public enum MismatchType { DIFF, EXTRA, MISSING, DUPLICATE, NON_UNIQUE_JOIN };

    /// <summary>
    /// Serialized by ProfileEntry.ToString as "Y"/"N" plus optional approver and timestamp, and
    /// rebuilt in getProfileEntry only for row entries.
    /// </summary>
    public class ApprovalStatus
    {
      public bool IsApproved { get; private set; }
      public string Approver { get; private set; }
      public DateTime? ApprovalDateTime { get; private set; }
      public ApprovalStatus(bool isApproved, string approver, DateTime? approvalDateTime)
      {
        IsApproved = isApproved;
        Approver = approver;
        ApprovalDateTime = approvalDateTime;
      }
    }

    /// <summary>
    /// Equality and hashing use only MismatchType, NamePathType and ElementID, so two comments on
    /// the same node are the same dictionary key even when their text, IDs or values differ.
    /// Message text is resolved through the library entries on each read.
    /// </summary>
    public class Comment
    {
      public NamePathType NamePathType { get; private set; }
      public MismatchType MismatchType { get; private set; }
      public string ElementID { get; private set; }
      /// <summary>
      /// The setter is internal so the profile's CommentIDChanged handlers can renumber a comment
      /// after its library entry changes IDs.
      /// </summary>
      public int? CurrentCommentMessageID
      {
        get
        {
          return currentCommentMessageID;
        }

        internal set
        {
          currentCommentMessageID = value;
        }
      }

      public int? PriorCommentMessageID
      {
        get
        {
          return priorCommentMessageID;
        }

        internal set
        {
          priorCommentMessageID = value;
        }
      }

      public string LeftValue { get; protected set; }
      public string RightValue { get; set; }
      public long ObjectReferenceID { get; private set; }
      /// <summary>
      /// Joins date, library text and commenter with colons. For example, date D, text T and
      /// commenter C give "D:T:C", and text T alone gives "T". Returns empty when there is no
      /// library entry or no ID.
      /// </summary>
      public string CurrentCommentMessage
      {
        get
        {
          if (this.CurrentCommentsLibraryEntry != null && this.CurrentCommentMessageID != null)
          {
            return (string.IsNullOrEmpty(this.CurrentCommentDate) ? string.Empty : this.CurrentCommentDate + ":") +
                this.CurrentCommentsLibraryEntry.GetCommentByID(this.CurrentCommentMessageID.Value) +
                (string.IsNullOrEmpty(this.CurrentCommenter) ? string.Empty : ":" + this.CurrentCommenter);
          }
          else
          {
            return string.Empty;
          }
        }
      }

      /// <summary>
      /// Same composition as CurrentCommentMessage, but resolved against the prior library entry
      /// and prior ID.
      /// </summary>
      public string PriorCommentMessage
      {
        get
        {
          if (this.PriorCommentsLibraryEntry != null && this.PriorCommentMessageID != null)
          {
            return (string.IsNullOrEmpty(this.PriorCommentDate) ? string.Empty : this.PriorCommentDate + ":") +
                this.PriorCommentsLibraryEntry.GetCommentByID(this.PriorCommentMessageID.Value) +
                (string.IsNullOrEmpty(this.PriorCommenter) ? string.Empty : ":" + this.PriorCommenter);
          }
          else
          {
            return string.Empty;
          }
        }
      }

      /// <summary>
      /// Dates stay as raw strings; getProfileEntry reads them with date parsing off, so they
      /// round-trip unchanged.
      /// </summary>
      public string CurrentCommentDate { get; private set; } = null;
      public string CurrentCommenter { get; private set; } = null;
      public string PriorCommentDate { get; private set; } = null;
      public string PriorCommenter { get; private set; } = null;

      public CommentsLibrary.CommentsLibraryEntry CurrentCommentsLibraryEntry { get; internal set; } = null;
      public CommentsLibrary.CommentsLibraryEntry PriorCommentsLibraryEntry { get; internal set; } = null;

      /// <summary>
      /// Shared by every Comment instance. Each constructor post-increments it, so the first
      /// Comment gets 0, the next 1, and so on, giving each instance its own ObjectReferenceID for
      /// adding and removing library references.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] private static long referenceID = 0;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int? currentCommentMessageID = null;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int? priorCommentMessageID = null;

      /// <summary>
      /// Builds a comment from message text. A text already in the library reuses its ID, and a new
      /// text is added first. The date and commenter are kept only when a library entry and a
      /// non-empty message are both present; otherwise they stay null and no reference is
      /// registered.
      /// </summary>
      public Comment(CommentsLibrary.CommentsLibraryEntry currentCommentsLibraryEntry,
          CommentsLibrary.CommentsLibraryEntry priorCommentsLibraryEntry,
          NamePathType namePathType,
          MismatchType mismatchType,
          string elementID,
          string currentCommentMessage,
          string priorCommentMessage,
          string currentCommentDate,
          string currentCommenter,
          string priorCommentDate,
          string priorCommenter,
          string leftValue,
          string rightValue)
      {
        this.ObjectReferenceID = referenceID++;
        this.CurrentCommentsLibraryEntry = currentCommentsLibraryEntry;
        this.PriorCommentsLibraryEntry = priorCommentsLibraryEntry;
        this.NamePathType = namePathType;
        this.MismatchType = mismatchType;
        this.ElementID = elementID;
        if (currentCommentsLibraryEntry != null && !string.IsNullOrEmpty(currentCommentMessage))
        {
          // Identical texts in one file's library share one ID, so many comments can point at a
          // single library record.
          this.CurrentCommentMessageID = currentCommentsLibraryEntry.GetIDByComment(currentCommentMessage);
          if (this.CurrentCommentMessageID == null)
          {
            this.CurrentCommentMessageID = currentCommentsLibraryEntry.AddComment(currentCommentMessage);
          }

          this.CurrentCommentDate = currentCommentDate;
          this.CurrentCommenter = currentCommenter;
          // Registers this instance under its ObjectReferenceID.
          // RemoveReferencesFromCommentsLibraries later uses the same ID and reference ID to undo
          // it.
          currentCommentsLibraryEntry.AddReferenceToComment(this.CurrentCommentMessageID.Value, this.ObjectReferenceID, this);
        }

        if (priorCommentsLibraryEntry != null && !string.IsNullOrEmpty(priorCommentMessage))
        {
          this.PriorCommentMessageID = priorCommentsLibraryEntry.GetIDByComment(priorCommentMessage);
          if (this.PriorCommentMessageID == null)
          {
            this.PriorCommentMessageID = priorCommentsLibraryEntry.AddComment(priorCommentMessage);
          }

          this.PriorCommentDate = priorCommentDate;
          this.PriorCommenter = priorCommenter;
          priorCommentsLibraryEntry.AddReferenceToComment(this.PriorCommentMessageID.Value, this.ObjectReferenceID, this);
        }

        this.LeftValue = leftValue;
        this.RightValue = rightValue;
      }

      /// <summary>
      /// Builds a comment from IDs already stored in the file, without looking at text or checking
      /// that the ID exists. If an ID is non-null, the matching library entry must be non-null, or
      /// the AddReferenceToComment call throws NullReferenceException.
      /// </summary>
      public Comment(CommentsLibrary.CommentsLibraryEntry currentCommentsLibraryEntry,
          CommentsLibrary.CommentsLibraryEntry priorCommentsLibraryEntry,
          NamePathType namePathType,
          MismatchType mismatchType,
          string elementID,
          int? currentCommentMessageID,
          int? priorCommentMessageID,
          string currentCommentDate,
          string currentCommenter,
          string priorCommentDate,
          string priorCommenter,
          string leftValue,
          string rightValue)
      {
        this.ObjectReferenceID = referenceID++;
        this.CurrentCommentsLibraryEntry = currentCommentsLibraryEntry;
        this.PriorCommentsLibraryEntry = priorCommentsLibraryEntry;
        this.NamePathType = namePathType;
        this.MismatchType = mismatchType;
        this.ElementID = elementID;
        this.CurrentCommentMessageID = currentCommentMessageID;
        this.CurrentCommentDate = currentCommentDate;
        this.CurrentCommenter = currentCommenter;
        if (this.CurrentCommentMessageID != null)
        {
          currentCommentsLibraryEntry.AddReferenceToComment(this.CurrentCommentMessageID.Value, this.ObjectReferenceID, this);
        }

        this.PriorCommentMessageID = priorCommentMessageID;
        this.PriorCommentDate = priorCommentDate;
        this.PriorCommenter = priorCommenter;
        if (this.PriorCommentMessageID != null)
        {
          priorCommentsLibraryEntry.AddReferenceToComment(this.PriorCommentMessageID.Value, this.ObjectReferenceID, this);
        }

        this.LeftValue = leftValue;
        this.RightValue = rightValue;
      }

      /// <summary>
      /// Text-based form with no dates or commenters; it chains to the first constructor with nulls
      /// for those four fields.
      /// </summary>
      public Comment(CommentsLibrary.CommentsLibraryEntry currentCommentsLibraryEntry,
          CommentsLibrary.CommentsLibraryEntry priorCommentsLibraryEntry,
          NamePathType namePathType,
          MismatchType mismatchType,
          string elementID,
          string currentCommentMessage,
          string priorCommentMessage,
          string leftValue,
          string rightValue) :
          this(currentCommentsLibraryEntry, priorCommentsLibraryEntry, namePathType, mismatchType, elementID, currentCommentMessage, priorCommentMessage,
              null, null, null, null, leftValue, rightValue)
      {
      }

      /// <summary>
      /// Minimal form used for cell entries: at most a current message, no prior side, and null
      /// left and right values. The prior library entry is left unset.
      /// </summary>
      public Comment(CommentsLibrary.CommentsLibraryEntry currentCommentsLibraryEntry,
          CommentsLibrary.CommentsLibraryEntry priorCommentsLibraryEntry,
          NamePathType namePathType,
          MismatchType mismatchType,
          string elementID,
          string currentCommentMessage)
      {
        this.ObjectReferenceID = referenceID++;
        this.CurrentCommentsLibraryEntry = currentCommentsLibraryEntry;
        this.NamePathType = namePathType;
        this.MismatchType = mismatchType;
        this.ElementID = elementID;
        this.CurrentCommentMessageID = null;
        // An empty or null message, or a missing library entry, leaves CurrentCommentMessageID
        // null, so CurrentCommentMessage later returns empty.
        if (currentCommentsLibraryEntry != null && !string.IsNullOrEmpty(currentCommentMessage))
        {
          this.CurrentCommentMessageID = currentCommentsLibraryEntry.GetIDByComment(currentCommentMessage);
          if (this.CurrentCommentMessageID == null)
          {
            this.CurrentCommentMessageID = currentCommentsLibraryEntry.AddComment(currentCommentMessage);
          }

          currentCommentsLibraryEntry.AddReferenceToComment(this.CurrentCommentMessageID.Value, this.ObjectReferenceID, this);
        }

        this.PriorCommentMessageID = null;
        this.LeftValue = null;
        this.RightValue = null;
      }

      public override bool Equals(object obj)
      {
        if (!(obj is Comment))
        {
          return false;
        }
        else
        {
          Comment comment = obj as Comment;
          // Compares the same three fields that GetHashCode mixes, keeping the two methods
          // consistent for dictionary keys.
          return this.MismatchType == comment.MismatchType && this.NamePathType == comment.NamePathType && this.ElementID == comment.ElementID;
        }
      }

      public override int GetHashCode()
      {
        // Each step multiplies by 43 and adds the next hash, wrapping on overflow in the default
        // unchecked context. A null ElementID throws here, so comments used as keys need one.
        int result = 43;
        result = result * 43 + this.MismatchType.GetHashCode();
        result = result * 43 + this.NamePathType.GetHashCode();
        result = result * 43 + this.ElementID.GetHashCode();
        return result;
      }

      /// <summary>
      /// Releases whichever of the current and prior references were registered; a side with no
      /// library entry or no ID is skipped.
      /// </summary>
      public void RemoveReferencesFromCommentsLibraries()
      {
        if (this.CurrentCommentsLibraryEntry != null && this.CurrentCommentMessageID != null)
        {
          this.CurrentCommentsLibraryEntry.RemoveReferenceToComment(this.CurrentCommentMessageID.Value, this.ObjectReferenceID);
        }

        if (this.PriorCommentsLibraryEntry != null && this.PriorCommentMessageID != null)
        {
          this.PriorCommentsLibraryEntry.RemoveReferenceToComment(this.PriorCommentMessageID.Value, this.ObjectReferenceID);
        }
      }
    }

    /// <summary>
    /// One profile line: a ROW or CELL target in one file, identified by sorted key-column values.
    /// Comments maps each Comment to itself, so a lookup with an equal comment returns the stored
    /// instance.
    /// </summary>
    public class ProfileEntry
    {
      public EntryType EntryType { get; private set; }
      public TargetType TargetType { get; private set; }
      public string FileName { get; private set; }
      /// <summary>
      /// Sorted so the hash loop and the serialized keyValues array follow key order regardless of
      /// the order in which keys were read.
      /// </summary>
      public SortedDictionary<string, string> KeyValues { get; private set; }
      public Dictionary<Comment, Comment> Comments { get; set; } = new Dictionary<Comment, Comment>();
      public ApprovalStatus ApprovalStatus { get; set; } = null;

      /// <summary>
      /// Used for row and configuration entries, which start with no comments. A null approval
      /// becomes "not approved" with no approver or time, so ToString can always dereference
      /// ApprovalStatus.
      /// </summary>
      public ProfileEntry(EntryType entryType, TargetType targetType, string fileName,
          SortedDictionary<string, string> keyValues, ApprovalStatus approvalStatus = null)
      {
        this.EntryType = entryType;
        this.TargetType = targetType;
        this.FileName = fileName;
        this.KeyValues = keyValues;
        this.ApprovalStatus = approvalStatus == null ? new ApprovalStatus(false, null, null) : approvalStatus;
      }

      /// <summary>
      /// Cell form: creates exactly one comment. Equals, GetHashCode, ToString and AddEntry call
      /// Single() on cell entries and would throw if Comments held zero or several.
      /// </summary>
      public ProfileEntry(CommentsLibrary.CommentsLibraryEntry currentCommentsLibraryEntry,
          EntryType entryType, TargetType targetType, string fileName, SortedDictionary<string, string> keyValues,
          NamePathType namePathType, MismatchType mismatchType, string elementID, string comment)
      {
        this.EntryType = entryType;
        this.TargetType = targetType;
        this.FileName = fileName;
        this.KeyValues = keyValues;
        Comment commentObject = new Comment(currentCommentsLibraryEntry, null, namePathType, mismatchType, elementID, comment);
        this.Comments[commentObject] = commentObject;
        this.ApprovalStatus = new ApprovalStatus(false, null, null);
      }

      /// <summary>
      /// Adds or replaces a comment on the same node and mismatch. References of the comment being
      /// replaced are released first, so the library does not keep counting it.
      /// </summary>
      public void AddComment(Comment comment)
      {
        Comment matchingComment = null;
        if (this.Comments.TryGetValue(comment, out matchingComment))
        {
          matchingComment.CurrentCommentsLibraryEntry?.RemoveReferenceToComment(matchingComment.CurrentCommentMessageID, matchingComment.ObjectReferenceID);
          matchingComment.PriorCommentsLibraryEntry?.RemoveReferenceToComment(matchingComment.PriorCommentMessageID, matchingComment.ObjectReferenceID);
        }

        // For an existing equal key the dictionary keeps the old key object but stores the new
        // comment as the value, and the value is what Values and TryGetValue return.
        this.Comments[comment] = comment;
      }

      public override bool Equals(object obj)
      {
        ProfileEntry pe = obj as ProfileEntry;
        if (pe == null)
        {
          return false;
        }
        else
        {
          // File name and target type must always match. Configuration entries then also need the
          // same EntryType and ignore keys entirely.
          bool result = (pe.FileName == this.FileName && pe.TargetType == this.TargetType);
          if (this.EntryType == EntryType.COMPARISON_CONFIGURATION || pe.EntryType == EntryType.COMPARISON_CONFIGURATION)
          {
            return result && this.EntryType == pe.EntryType;
          }

          // Other entry types do not compare EntryType, so for example a TRIAGE and a KNOWN_ISSUE
          // on the same file, keys and cell are equal, and one replaces the other in the profile.
          result &= this.KeyValues.Count == pe.KeyValues.Count;
          if (!result)
          {
            return false;
          }

          // Checking both directions, after the count check, makes this an exact match of the
          // key/value sets.
          foreach (KeyValuePair<string, string> kv in this.KeyValues)
          {
            result &= pe.KeyValues.ContainsKey(kv.Key) && pe.KeyValues[kv.Key] == kv.Value;
          }

          foreach (KeyValuePair<string, string> kv in pe.KeyValues)
          {
            result &= this.KeyValues.ContainsKey(kv.Key) && this.KeyValues[kv.Key] == kv.Value;
          }

          // Row entries are equal regardless of their comments. Cells add the identity of their
          // single comment, so two cells in the same row differ when they name different nodes or
          // mismatch kinds.
          if (this.TargetType == TargetType.CELL)
          {
            Comment comment1 = this.Comments.Single().Value;
            Comment comment2 = pe.Comments.Single().Value;
            result &= comment1.MismatchType == comment2.MismatchType && comment1.NamePathType == comment2.NamePathType && comment1.ElementID == comment2.ElementID;
          }

          return result;
        }
      }

      /// <summary>
      /// Mirrors Equals: configuration entries hash only target, file and type; other entries hash
      /// keys, values and, for cells, the single comment's identity, but not EntryType.
      /// </summary>
      public override int GetHashCode()
      {
        int result = 43;
        result = result * 43 + this.TargetType.GetHashCode();
        result = result * 43 + this.FileName.GetHashCode();
        if (this.EntryType == EntryType.COMPARISON_CONFIGURATION)
        {
          return result * 43 + this.EntryType.GetHashCode();
        }

        // Configuration entries, whose values are null, return before this loop. A null value on
        // another entry type would throw here.
        foreach (KeyValuePair<string, string> kv in this.KeyValues)
        {
          result = (result * 43 + kv.Key.GetHashCode()) * 43 + kv.Value.GetHashCode();
        }

        if (this.TargetType == TargetType.CELL)
        {
          Comment comment = this.Comments.Single().Value;
          result = result * 43 + comment.MismatchType.GetHashCode();
          result = result * 43 + comment.NamePathType.GetHashCode();
          result = result * 43 + comment.ElementID.GetHashCode();
        }

        return result;
      }

      /// <summary>
      /// Produces one JSON object. Cell CRITICAL_ISSUE becomes "error", row CRITICAL_ISSUE
      /// "critical_issue", configuration "comparisonConfiguration", and other types their
      /// lower-cased names; getProfileEntry reverses all of these.
      /// </summary>
      public override string ToString()
      {
        JObject entry = new JObject();
        string entryType = this.EntryType == EntryType.COMPARISON_CONFIGURATION ? "comparisonConfiguration" :
            (this.EntryType == EntryType.CRITICAL_ISSUE && this.TargetType == TargetType.CELL) ? "error" : this.EntryType.ToString().ToLower();

        entry.Add("entryType", entryType);
        entry.Add("target", this.TargetType.ToString().ToLower());
        entry.Add("testCaseName", this.FileName);
        if (this.EntryType != EntryType.COMPARISON_CONFIGURATION)
        {
          JArray keyValueArray = new JArray();
          foreach (KeyValuePair<string, string> kv in this.KeyValues)
          {
            JObject kvObject = new JObject();
            kvObject.Add("key", kv.Key);
            kvObject.Add("value", kv.Value);
            keyValueArray.Add(kvObject);
          }

          entry.Add("keyValues", keyValueArray);
          JObject approvalStatusObject = new JObject();
          approvalStatusObject.Add("isApproved", this.ApprovalStatus.IsApproved ? "Y" : "N");
          if (this.ApprovalStatus.Approver != null)
          {
            approvalStatusObject.Add("approver", this.ApprovalStatus.Approver);
          }

          if (this.ApprovalStatus.ApprovalDateTime != null)
          {
            // Written with an invariant culture and a fixed pattern so that DateTime.Parse with
            // the invariant culture in getProfileEntry reads it back the same.
            approvalStatusObject.Add("approvalDateTime", (this.ApprovalStatus.ApprovalDateTime.Value).ToString("M/d/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
          }

          entry.Add("approvalStatus", approvalStatusObject);
        }
        else
        {
          // Configuration entries keep only key names, with null values, so just the keys are
          // written.
          JArray keysArray = new JArray();
          foreach (string key in this.KeyValues.Keys)
          {
            keysArray.Add(key);
          }

          entry.Add("keys", keysArray);
        }

        // Cells write their single comment as flat fields. "comment" holds the composed message,
        // which the cell branch of getProfileEntry reads back as plain text.
        if (this.TargetType == TargetType.CELL && this.EntryType != EntryType.COMPARISON_CONFIGURATION)
        {
          Comment comment = this.Comments.Single().Value;
          entry.Add("namePathType", comment.NamePathType.ToString().ToLower());
          entry.Add("mismatchType", comment.MismatchType.ToString().ToLower());
          entry.Add("node", comment.ElementID);
          entry.Add("comment", comment.CurrentCommentMessage);
          // -1 stands for "no ID". The row reader maps -1 back to null; the cell reader ignores
          // this field.
          entry.Add("currentCommentID", comment.CurrentCommentMessageID != null ? comment.CurrentCommentMessageID :  -1);
        }
        else if (this.EntryType != EntryType.COMPARISON_CONFIGURATION)
        {
          JArray commentsArray = new JArray();
          foreach (Comment comment in this.Comments.Values)
          {
            JObject commentObject = new JObject();
            commentObject.Add("namePathType", comment.NamePathType.ToString().ToLower());
            commentObject.Add("mismatchType", comment.MismatchType.ToString().ToLower());
            commentObject.Add("node", comment.ElementID);
            // Row comments write an empty text and rely on currentCommentID. Because that field is
            // present, the reader takes the ID-based constructor and resolves the text from the
            // library.
            commentObject.Add("comment", string.Empty);
            commentObject.Add("currentCommentID", comment.CurrentCommentMessageID != null ? comment.CurrentCommentMessageID : -1);
            if (!string.IsNullOrEmpty(comment.CurrentCommentDate))
            {
              commentObject.Add("currentCommentDate", comment.CurrentCommentDate);
            }

            if (!string.IsNullOrEmpty(comment.CurrentCommenter))
            {
              commentObject.Add("currentCommenter", comment.CurrentCommenter);
            }

            // Prior date and commenter are only written together with a prior ID, since without
            // one they cannot be shown.
            if (comment.PriorCommentMessageID != null)
            {
              commentObject.Add("priorCommentID", comment.PriorCommentMessageID);
              if (!string.IsNullOrEmpty(comment.PriorCommentDate))
              {
                commentObject.Add("priorCommentDate", comment.PriorCommentDate);
              }

              if (!string.IsNullOrEmpty(comment.PriorCommenter))
              {
                commentObject.Add("priorCommenter", comment.PriorCommenter);
              }
            }

            commentObject.Add("leftValue", comment.LeftValue);
            commentObject.Add("rightValue", comment.RightValue);

            commentsArray.Add(commentObject);
          }

          entry.Add("comments", commentsArray);
        }

        // Formatting.None keeps the entry on one line, which the line-by-line readers in Parse
        // depend on.
        return entry.ToString(Formatting.None);
      }

      /// <summary>
      /// Releases the library references of every comment in this entry. Callers use it before an
      /// equal entry replaces this one.
      /// </summary>
      public void RemoveReferencesFromCommentsLibraries()
      {
        foreach (Comment comment in this.Comments.Values)
        {
          comment.RemoveReferencesFromCommentsLibraries();
        }
      }
    }

    /// <summary>
    /// Holds profile entries keyed by their own equality, along with one current and one prior
    /// comments library shared by all of their comments.
    /// </summary>
    public class MismatchesProfile
    {
      public CommentsLibrary CurrentCommentsLibrary { get; internal set; } = new CommentsLibrary();
      public CommentsLibrary PriorCommentsLibrary { get; internal set; } = new CommentsLibrary();
      /// <summary>
      /// Key and value are the same entry, so TryGetValue with an equal probe returns the stored
      /// instance whose references can then be released.
      /// </summary>
      public Dictionary<ProfileEntry, ProfileEntry> ProfileEntries { get; private set; } = new Dictionary<ProfileEntry, ProfileEntry>();
      public MismatchesProfile()
      {
      }

      public MismatchesProfile(CommentsLibrary currentCommentsLibrary, CommentsLibrary priorCommentsLibrary)
      {
        this.CurrentCommentsLibrary = currentCommentsLibrary;
        this.PriorCommentsLibrary = priorCommentsLibrary;
      }

      /// <summary>
      /// Inserts or replaces the equal entry. For cell PATH entries it first removes a matching
      /// NAME entry, and when asked it releases the replaced entry's library references.
      /// </summary>
      public void AddEntry(ProfileEntry profileEntry, bool deleteOldCommentsReferences)
      {
        if (profileEntry.TargetType == TargetType.CELL &&
            profileEntry.EntryType != EntryType.COMPARISON_CONFIGURATION)
        {
          Comment comment = profileEntry.Comments.Single().Value;
          if (comment.NamePathType == NamePathType.PATH)
          {
            /* For backwards compatibility: later versions of RegTool will count duplicates/extras/missing
                * cell ProfileEntry objects as identical even if the name path types are different. But when we
                * update the profile, we need to delete old ProfileEntry objects of the same mismatch type on the
                * same file for the same columns (key/value pairs) at the same cell, even if the name path types
                * differ. To do that, we create a dummy ProfileEntry object with the same column key/values, the same
                * file name, and the same cell as the new object, but with name path type NAME. By the rules mentioned
                * above, it will be counted as identical to any other cell ProfileEntry object in this file for the
                * same columns (key/values) at the same cell if the mismatch type also matches.
                */

            string elementID = comment.ElementID.Contains("/") ? comment.ElementID.Substring(comment.ElementID.LastIndexOf('/') + 1) : comment.ElementID;
            // The probe keeps only the text after the last "/", so an element ID "a/b/c" becomes
            // "c". It passes a null library entry, so its Comment registers no reference and needs
            // no cleanup.
            ProfileEntry dummyEntry = new ProfileEntry(null, profileEntry.EntryType, TargetType.CELL, profileEntry.FileName, profileEntry.KeyValues, NamePathType.NAME, comment.MismatchType, elementID, string.Empty);
            // With name path type NAME in the probe, this finds only a stored NAME cell with the
            // same file, keys, mismatch type and that trimmed element ID.
            if (this.ProfileEntries.TryGetValue(dummyEntry, out ProfileEntry oldEntry))
            {
              oldEntry.RemoveReferencesFromCommentsLibraries();
              this.ProfileEntries.Remove(dummyEntry);
            }
          }
        }

        // Without this cleanup, the replaced entry's comments would keep their references in the
        // libraries after the entry itself is gone.
        if (deleteOldCommentsReferences)
        {
          if (this.ProfileEntries.TryGetValue(profileEntry, out ProfileEntry oldEntry))
          {
            oldEntry.RemoveReferencesFromCommentsLibraries();
          }
        }

        // On an equal key the old key object stays and only the value changes; ToString reads
        // Values, so the new entry is what gets written.
        this.ProfileEntries[profileEntry] = profileEntry;
      }

      /// <summary>
      /// Writes entries grouped by file under ";fileName" header lines, in sorted file-name order.
      /// NOT_REVIEWED entries are left out, so they are lost on a save and reload.
      /// </summary>
      public override string ToString()
      {
        SortedDictionary<string, List<ProfileEntry>> profileContent = new SortedDictionary<string, List<ProfileEntry>>();
        foreach (ProfileEntry entry in this.ProfileEntries.Values)
        {
          if (entry.EntryType == EntryType.NOT_REVIEWED)
          {
            continue;
          }

          List<ProfileEntry> entryList = null;
          if (!profileContent.TryGetValue(entry.FileName, out entryList))
          {
            entryList = new List<ProfileEntry>();
            profileContent.Add(entry.FileName, entryList);
          }

          entryList.Add(entry);
        }

        StringBuilder sb = new StringBuilder();
        foreach (string fileName in profileContent.Keys)
        {
          sb.Append(";" + fileName + Environment.NewLine);
          foreach (ProfileEntry entry in profileContent[fileName])
          {
            sb.Append(entry + Environment.NewLine);
          }
        }

        return sb.ToString();
      }

      /// <summary>
      /// Merges both pairs of comment libraries first, then builds a profile that reuses the right
      /// profile's library objects rather than copies. Right entries are added first and left
      /// entries second, so an equal left entry wins.
      /// </summary>
      public static MismatchesProfile MergeProfiles(MismatchesProfile leftProfile,
          MismatchesProfile rightProfile,
          bool transferCommentsReferenceLinks,
          string targetFileID)
      {
        CommentsLibrary.MergeCommentsLibraries(
            leftProfile.CurrentCommentsLibrary, rightProfile.CurrentCommentsLibrary,
            transferCommentsReferenceLinks, targetFileID);
        CommentsLibrary.MergeCommentsLibraries(
            leftProfile.PriorCommentsLibrary, rightProfile.PriorCommentsLibrary,
            transferCommentsReferenceLinks, targetFileID);

        MismatchesProfile result = new MismatchesProfile(rightProfile.CurrentCommentsLibrary, rightProfile.PriorCommentsLibrary);
        // Right entries are added whatever targetFileID is; only the left side is filtered.
        foreach (ProfileEntry pe in rightProfile.ProfileEntries.Values)
        {
          result.AddEntry(pe, true);
        }

        foreach (ProfileEntry pe in leftProfile.ProfileEntries.Values)
        {
          // A null targetFileID takes every left entry; otherwise only entries whose file name
          // matches are taken.
          if (targetFileID != null && pe.FileName != targetFileID)
          {
            continue;
          }

          // If this is the same profile entry as an entry in the registered profile, but with a
          // different comment, then the new comment will replace the old comment and the old comment 
          // will be discarded.
          result.AddEntry(pe, true);
        }

        return result;
      }

      /// <summary>
      /// Returns the file's current library entry, creating it if missing. The remove-then-add
      /// keeps exactly one handler attached across repeated calls, because the handler is a single
      /// delegate instance stored in a field and removing one that is not attached does nothing.
      /// </summary>
      public CommentsLibrary.CommentsLibraryEntry GetOrAddCurrentCommentsLibraryEntry(string leftFileID)
      {
        CommentsLibrary.CommentsLibraryEntry currentCommentsLibraryEntry = this.CurrentCommentsLibrary.GetCommentLibraryEntry(leftFileID);
        if (currentCommentsLibraryEntry == null)
        {
          currentCommentsLibraryEntry = this.CurrentCommentsLibrary.AddCommentLibraryEntry(leftFileID);
        }

        currentCommentsLibraryEntry.CommentIDChanged -= this.currentCommentIDChangedEventHandler;
        currentCommentsLibraryEntry.CommentIDChanged += this.currentCommentIDChangedEventHandler;
        return currentCommentsLibraryEntry;
      }

      /// <summary>
      /// Prior-library counterpart of GetOrAddCurrentCommentsLibraryEntry, with the same
      /// single-attachment handling for its handler.
      /// </summary>
      public CommentsLibrary.CommentsLibraryEntry GetOrAddPriorCommentsLibraryEntry(string leftFileID)
      {
        CommentsLibrary.CommentsLibraryEntry priorCommentsLibraryEntry = this.PriorCommentsLibrary.GetCommentLibraryEntry(leftFileID);
        if (priorCommentsLibraryEntry == null)
        {
          priorCommentsLibraryEntry = this.PriorCommentsLibrary.AddCommentLibraryEntry(leftFileID);
        }

        priorCommentsLibraryEntry.CommentIDChanged -= this.priorCommentIDChangedEventHandler;
        priorCommentsLibraryEntry.CommentIDChanged += this.priorCommentIDChangedEventHandler;
        return priorCommentsLibraryEntry;
      }

      /// <summary>
      /// Drops every entry for one file and both of its library entries. Keys are collected first
      /// because removing from a Dictionary while enumerating it throws.
      /// </summary>
      public void Delete(string comparisonID)
      {
        List<ProfileEntry> toDelete = new List<ProfileEntry>();
        foreach (ProfileEntry pe in this.ProfileEntries.Keys)
        {
          if (pe.FileName != comparisonID)
          {
            continue;
          }

          toDelete.Add(pe);
        }

        foreach (ProfileEntry  peToDelete in toDelete)
        {
          this.ProfileEntries.Remove(peToDelete);
        }

        // The file's whole library entries are removed, so per-comment references are not released
        // one by one beforehand.
        this.CurrentCommentsLibrary.commentLibraryEntries.Remove(comparisonID);
        this.PriorCommentsLibrary.commentLibraryEntries.Remove(comparisonID);
      }

      /// <summary>
      /// Called with the referencing object and its new ID. Only Comment references are updated,
      /// and a null new ID clears the comment's link so its message reads as empty.
      /// </summary>
      private Action<object, int, int?> currentCommentIDChangedEventHandler = (object reference, int oldID, int? newID) =>
      {
        Comment comment = reference as Comment;
        if (comment != null)
        {
          comment.CurrentCommentMessageID = newID;
        }
      };

      /// <summary>
      /// Same as the current handler, but it updates the prior ID.
      /// </summary>
      private Action<object, int, int?> priorCommentIDChangedEventHandler = (object reference, int oldID, int? newID) =>
      {
        Comment comment = reference as Comment;
        if (comment != null)
        {
          comment.PriorCommentMessageID = newID;
        }
      };
    }

    /// <summary>
    /// Null library content keeps the profile's existing library. Libraries must be replaced before
    /// lines are read, because getProfileEntry attaches new comments to whatever libraries the
    /// profile holds at that moment.
    /// </summary>
    public void Parse(Stream inputStream, string currentCommentsLibraryContent, string priorCommentsLibraryContent)
    {
      if (currentCommentsLibraryContent != null)
      {
        this.Profile.CurrentCommentsLibrary = new CommentsLibrary(currentCommentsLibraryContent);
      }

      if (priorCommentsLibraryContent != null)
      {
        this.Profile.PriorCommentsLibrary = new CommentsLibrary(priorCommentsLibraryContent);
      }

      // Disposing the StreamReader at the end of the using block also disposes inputStream.
      using (StreamReader sr = new StreamReader(inputStream, Encoding.UTF8))
      {
        string line;
        while ((line = sr.ReadLine()) != null)
        {
          ProfileEntry entry = getProfileEntry(line);
          if (entry != null)
          {
            this.Profile.AddEntry(entry, true);
          }
        }
      }
    }

    public void Parse(string remoteProfileData, string currentCommentsLibraryContent, string priorCommentsLibraryContent)
    {
      if (currentCommentsLibraryContent != null)
      {
        this.Profile.CurrentCommentsLibrary = new CommentsLibrary(currentCommentsLibraryContent);
      }

      if (priorCommentsLibraryContent != null)
      {
        this.Profile.PriorCommentsLibrary = new CommentsLibrary(priorCommentsLibraryContent);
      }

      // Splitting on CR and LF separately turns each CRLF into an extra empty line;
      // getProfileEntry returns null for it, so it is skipped.
      string[] lines = remoteProfileData.Split('\r','\n');
      foreach (string line in lines)
      {
        ProfileEntry entry = getProfileEntry(line);
        if (entry != null)
        {
          this.Profile.AddEntry(entry, true);
        }
      }
    }

    public MismatchesProfile Profile { get; private set; } = new MismatchesProfile();

    /// <summary>
    /// Returns null for lines that do not start with "{", such as ";fileName" headers and blank
    /// lines, and for objects with no entryType. Malformed JSON or an unknown enum name throws
    /// instead.
    /// </summary>
    public ProfileEntry getProfileEntry(string line)
    {
      if (!line.Trim().StartsWith("{"))
      {
        return null;
      }

      // DateParseHandling.None keeps date-like values as strings, so comment dates and approval
      // times are not reformatted by the reader before they are cast to string.
      JsonTextReader reader = new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None };
      JObject jEntry = JObject.Load(reader);
      if (jEntry["entryType"] == null)
      {
        return null;
      }

      string JEntryType = (string)jEntry["entryType"];
      if (JEntryType == "error")
      {
        JEntryType = "CRITICAL_ISSUE";
      }
      else if (JEntryType == "comparisonConfiguration")
      {
        JEntryType = "COMPARISON_CONFIGURATION";
      }

      // Upper-casing maps serialized names to enum names, for example "known_issue" to
      // KNOWN_ISSUE. Enum.Parse throws ArgumentException for any other text.
      EntryType entryType = (EntryType)Enum.Parse(typeof(EntryType), JEntryType.ToUpper());
      string fileName = (string)jEntry["testCaseName"];
      // Both library entries are fetched, creating them if needed and attaching the ID-changed
      // handlers, even for configuration lines that use neither.
      CommentsLibrary.CommentsLibraryEntry currentCommentsLibraryEntry = this.Profile.GetOrAddCurrentCommentsLibraryEntry(fileName);
      CommentsLibrary.CommentsLibraryEntry priorCommentsLibraryEntry = this.Profile.GetOrAddPriorCommentsLibraryEntry(fileName);
      ProfileEntry profileEntry = null;
      switch (entryType)
      {
        // Configuration entries get TargetType.CELL but no comment. Every Single() call in this
        // file excludes COMPARISON_CONFIGURATION or returns before reaching it.
        case EntryType.COMPARISON_CONFIGURATION:
          JArray keyArray = jEntry["keys"] as JArray;
          SortedDictionary<string, string> keys = new SortedDictionary<string, string>();
          if (keyArray != null)
          {
            for (int index = 0, size = keyArray.Count; index < size; ++index)
            {
              // Keys are stored with null values, and a repeated key name collapses to one entry.
              keys[(string)keyArray[index]] = null;
            }
          }


          profileEntry = new ProfileEntry(entryType, TargetType.CELL, fileName, keys);
          break;
        default:
          SortedDictionary<string, string> keyValues = new SortedDictionary<string, string>();
          if (jEntry["keyValues"] != null)
          {
            JArray keyValuesArray = (JArray)jEntry["keyValues"];
            for (int index = 0, size = keyValuesArray.Count; index < size; ++index)
            {
              JObject jKeyValue = (JObject)keyValuesArray[index];
              string key = (string)jKeyValue["key"];
              string value = (string)jKeyValue["value"];
              // A repeated key keeps the last value, and a missing "value" field gives null.
              keyValues[key] = value;
            }
          }

          // A line with no "target" field is treated as a cell.
          bool cell = jEntry["target"] == null || ((string)jEntry["target"]).ToLower() == "cell";
          if (cell)
          {
            string jNamePathType = (string)jEntry["namePathType"];
            NamePathType namePathType = (NamePathType)Enum.Parse(typeof(NamePathType), jNamePathType.ToUpper());
            string jMismatchType = (string)jEntry["mismatchType"];
            MismatchType mismatchType = (MismatchType)Enum.Parse(typeof(MismatchType), jMismatchType.ToUpper());
            string elementID = (string)jEntry["node"];
            // Cell text is used whole, with no date or commenter split, and any prior comment on a
            // cell line is ignored.
            string currentCommentMessage = (string)jEntry["comment"];
            profileEntry = new ProfileEntry(currentCommentsLibraryEntry, entryType, TargetType.CELL, fileName,
                keyValues, namePathType, mismatchType, elementID, currentCommentMessage);
          }
          else if (jEntry["comments"] != null)
          {
            // Reached only for row targets with a comments array. A row line without one leaves
            // profileEntry null, so the caller skips it.
            ApprovalStatus approvalStatus = null;
            if (jEntry["approvalStatus"] != null)
            {
              JObject jApprovalStatus = (JObject)jEntry["approvalStatus"];
              // Any value other than "Y", including a missing one, means not approved.
              bool isApproved = ((string)jApprovalStatus["isApproved"]) == "Y";
              string approver = jApprovalStatus["approver"] != null ? (string)jApprovalStatus["approver"] : null;
              DateTime? approvalDateTime = jApprovalStatus["approvalDateTime"] == null ? (DateTime?)null :
                DateTime.Parse((string)jApprovalStatus["approvalDateTime"], CultureInfo.InvariantCulture);
              approvalStatus = new ApprovalStatus(isApproved, approver, approvalDateTime);
            }

            profileEntry = new ProfileEntry(entryType, TargetType.ROW, fileName, keyValues, approvalStatus);
            JArray jCommentsArray = (JArray)jEntry["comments"];
            for (int index = 0, size = jCommentsArray.Count; index < size; ++index)
            {
              JObject jComment = (JObject)jCommentsArray[index];
              string jNamePathType = (string)jComment["namePathType"];
              NamePathType namePathType = (NamePathType)Enum.Parse(typeof(NamePathType), jNamePathType.ToUpper());
              string jMismatchType = (string)jComment["mismatchType"];
              MismatchType mismatchType = (MismatchType)Enum.Parse(typeof(MismatchType), jMismatchType.ToUpper());
              string elementID = (string)jComment["node"];
              string currentCommentMessage = (string)jComment["comment"];
              string priorCommentMessage = jComment["priorComment"] != null ? (string)jComment["priorComment"] : null;
              bool hasCurrentCommentID = jComment["currentCommentID"] != null;
              int? currentCommentID = hasCurrentCommentID ? (int?)jComment["currentCommentID"] : null;
              // The writer uses -1 for "no ID", so -1 becomes null and the Comment constructor
              // registers no reference for that side.
              currentCommentID = (currentCommentID == -1) ? null : currentCommentID;
              int? priorCommentID = jComment["priorCommentID"] == null ? null : (int?)jComment["priorCommentID"];
              priorCommentID = (priorCommentID == -1) ? null : priorCommentID;
              string leftValue = (string)jComment["leftValue"];
              string rightValue = (string)jComment["rightValue"];
              string currentCommentDate = jComment["currentCommentDate"] != null ? (string)jComment["currentCommentDate"] : null;
              string currentCommenter = jComment["currentCommenter"] != null ? (string)jComment["currentCommenter"] : null;
              string priorCommentDate = jComment["priorCommentDate"] != null ? (string)jComment["priorCommentDate"] : null;
              string priorCommenter = jComment["priorCommenter"] != null ? (string)jComment["priorCommenter"] : null;
              // The presence of currentCommentID marks the ID-based format. Even a value of -1
              // counts as present and takes this path, with a null ID.
              if (hasCurrentCommentID)
              {
                profileEntry.AddComment(new Comment(currentCommentsLibraryEntry, priorCommentsLibraryEntry,
                    namePathType, mismatchType, elementID, currentCommentID, priorCommentID, currentCommentDate, currentCommenter,
                    priorCommentDate, priorCommenter, leftValue, rightValue));
              }
              else
              {
                string currentCommentText;
                string priorCommentText;
                // Older lines hold combined messages; these calls fill the date, text and
                // commenter variables from them, overwriting any values read from the separate
                // fields.
                Utils.splitCommentMessage(currentCommentMessage, out currentCommentDate, out currentCommentText, out currentCommenter);
                Utils.splitCommentMessage(priorCommentMessage, out priorCommentDate, out priorCommentText, out priorCommenter);
                profileEntry.AddComment(new Comment(currentCommentsLibraryEntry, priorCommentsLibraryEntry,
                    namePathType, mismatchType, elementID, currentCommentText, priorCommentText,
                    currentCommentDate, currentCommenter, priorCommentDate, priorCommenter, leftValue, rightValue));
              }
            }
          }

          break;
      }

      // Null when a row line has no comments array; otherwise the built entry, which is not yet in
      // the profile until the caller passes it to AddEntry.
      return profileEntry;
    }
  }
}
