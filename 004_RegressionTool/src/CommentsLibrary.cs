/*
 * Keeps, per left file ID, a two-way numbering of comment messages and renumbers one file's
 * comments so they line up with another's. Each CommentsLibraryEntry holds an ID-to-message map
 * and a message-to-ID map, the used IDs, the free gaps below the highest one, the messages deleted
 * and not re-added, and, per ID, the objects that reference that comment; renumbering and deletion
 * are announced through CommentIDChanged. Libraries round-trip through a JSON array of
 * {leftFileID, comments:[{id, message}]} objects: the JSON constructor adds comments with their
 * stored IDs and only then works out the gaps. MergeCommentsLibraries first maps each left comment
 * to the right entry's ID for the same message, adding any missing message to the right. It then
 * moves left IDs along chains and cycles until they match, can hand references over to the right
 * entry, and finally replays left deletions on the right.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RegressionTool
{
    /// <summary>
    /// Groups one CommentsLibraryEntry per left file ID.
    /// </summary>
    public class CommentsLibrary
    {
        /// <summary>
        /// Returns null when no entry exists for the ID, so callers such as the merge can create
        /// one on demand.
        /// </summary>
        public CommentsLibraryEntry GetCommentLibraryEntry(string leftFileID)
        {
            CommentsLibraryEntry result;
            commentLibraryEntries.TryGetValue(leftFileID, out result);
            return result;
        }

        /// <summary>
        /// Dictionary.Add throws an ArgumentException if an entry for this ID already exists, so
        /// use GetCommentLibraryEntry first when the ID may already be present.
        /// </summary>
        public CommentsLibraryEntry AddCommentLibraryEntry(string leftFileID)
        {
            var commentsLibraryEntry = new CommentsLibraryEntry(leftFileID);
            commentLibraryEntries.Add(leftFileID, commentsLibraryEntry);
            return commentsLibraryEntry;
        }

        public Dictionary<string, CommentsLibraryEntry> commentLibraryEntries = new Dictionary<string, CommentsLibraryEntry>();

        /// <summary>
        /// Numbers distinct comment messages for one file; a message maps to exactly one ID and an
        /// ID to exactly one message.
        /// </summary>
        public class CommentsLibraryEntry
        {
            /// <summary>
            /// Only IsCommentsLimitReached reads this; AddComment does not check it.
            /// </summary>
            public static int MAX_COMMENTS_LIMIT = 2000;
            /// <summary>
            /// Raised with (reference object, old ID, new ID), where the new ID is null when the
            /// comment was deleted.
            /// </summary>
            public event Action<object, int, int?> CommentIDChanged;

            public string LeftFileID { get; private set; }
            public SortedDictionary<int, string> CommentsByIDs { get; private set; } = new SortedDictionary<int, string>();
            private Dictionary<string, int> idsByComments = new Dictionary<string, int>();
            /// <summary>
            /// Free IDs that a new comment can reuse, smallest first; usedIDs holds the IDs that
            /// currently carry a message.
            /// </summary>
            private SortedSet<int> availableIDs = new SortedSet<int>();
            private SortedSet<int> usedIDs = new SortedSet<int>();
            /// <summary>
            /// Messages removed through DeleteComment; AddComment(string) takes a message back out,
            /// and the merge deletes whatever remains here from the right library.
            /// </summary>
            public HashSet<string> DeletedComments { get; private set; } = new HashSet<string>();
            /// <summary>
            /// For each comment ID, the referencing objects keyed by their object ID.
            /// </summary>
            private Dictionary<int, Dictionary<long, object>> referencesByComments = new Dictionary<int, Dictionary<long, object>>();
            
            public CommentsLibraryEntry(string leftFileID)
            {
                this.LeftFileID = leftFileID;
            }

            public Dictionary<long, object> GetReferencesByCommentID(int id)
            {
                Dictionary<long, object> result;
                referencesByComments.TryGetValue(id, out result);
                return result;
            }

            public bool IsIDAvailable(int id)
            {
                return !usedIDs.Contains(id);
            }

            /// <summary>
            /// Takes the smallest gap, else the next ID above the highest used one, else 1; for
            /// example, used {1,2,4} with gap {3} gives 3, and used {1,2} with no gaps gives 3.
            /// </summary>
            public int GetFirstAvailableID()
            {
                return availableIDs.Count > 0 ? availableIDs.Min : (usedIDs.Count > 0 ? usedIDs.Max + 1 : 1);
            }

            public int GetMaximalUsedID()
            {
                return usedIDs.Count > 0 ? usedIDs.Max : 0;
            }

            /// <summary>
            /// Counts distinct messages, so at 2000 comments this returns true.
            /// </summary>
            public bool IsCommentsLimitReached()
            {
                return idsByComments.Count >= MAX_COMMENTS_LIMIT;
            }

            /// <summary>
            /// Returns false and changes nothing when the ID is unknown.
            /// </summary>
            public bool DeleteComment(int commentID)
            {
                if (CommentsByIDs.TryGetValue(commentID, out string commentMessage))
                {
                    idsByComments.Remove(commentMessage);
                    CommentsByIDs.Remove(commentID);
                    if (referencesByComments.TryGetValue(commentID, out Dictionary<long, object> references))
                    {
                        foreach (var reference in references.Values)
                        {
                            // Listeners are told of the deletion before the references are
                            // dropped, and a null new ID marks it as a deletion.
                            CommentIDChanged?.Invoke(reference, commentID, null);
                        }
                    }
                    referencesByComments.Remove(commentID);
                    usedIDs.Remove(commentID);
                    // The freed ID becomes reusable, and the message is recorded so a merge can
                    // delete it on the other side too.
                    availableIDs.Add(commentID);
                    DeletedComments.Add(commentMessage);
                    return true;
                }
                return false;
            }

            public bool DeleteComment(string commentMessage)
            {
                if (idsByComments.TryGetValue(commentMessage, out int commentID))
                {
                    return DeleteComment(commentID);
                }
                return false;
            }

            /// <summary>
            /// Keeps the same ID; returns false if the ID is unknown and throws if another comment
            /// already has the new text.
            /// </summary>
            public bool ChangeCommentMessage(int commentID, string newCommentMessage)
            {
                if (CommentsByIDs.TryGetValue(commentID, out string oldCommentMessage))
                {
                    // Checked before anything changes, so a failure leaves both maps as they were.
                    if (idsByComments.ContainsKey(newCommentMessage))
                    {
                        throw new Exception("Comment message already exists");
                    }
                    CommentsByIDs[commentID] = newCommentMessage;
                    idsByComments.Remove(oldCommentMessage);
                    idsByComments.Add(newCommentMessage, commentID);
                    return true;
                }
                return false;
            }

            public bool ChangeCommentMessage(string oldCommentMessage, string newCommentMessage)
            {
                if (idsByComments.TryGetValue(oldCommentMessage, out int commentID))
                {
                    return ChangeCommentMessage(commentID, newCommentMessage);
                }
                return false;
            }

            /// <summary>
            /// Throws if oldID has no comment or newID is already taken in CommentsByIDs; the merge
            /// orders its moves so that newID is always free at this point.
            /// </summary>
            public void ChangeCommentID(int oldID, int newID)
            {
                if (oldID == newID) return;

                string commentMessage = CommentsByIDs[oldID];
                CommentsByIDs.Remove(oldID);
                CommentsByIDs.Add(newID, commentMessage);
                idsByComments.Remove(commentMessage);
                idsByComments.Add(commentMessage, newID);

                // TryGetValue leaves this null when the comment has no references, which the check
                // before raising the event relies on.
                Dictionary<long, object> references;
                if (referencesByComments.TryGetValue(oldID, out references))
                {
                    referencesByComments.Remove(oldID);
                    referencesByComments.Add(newID, references);
                }

                // When newID jumps past the current maximum, the IDs skipped in between become
                // gaps; for example, with used {1,2} and newID 5, IDs 3 and 4 are added, and then
                // 5 is taken out.
                for (int id = usedIDs.Count > 0 ? usedIDs.Max + 1 : 1; id < newID; id++)
                {
                    availableIDs.Add(id);
                }
                availableIDs.Remove(newID);
                availableIDs.Add(oldID);
                usedIDs.Remove(oldID);
                usedIDs.Add(newID);

                // The event fires only after every map and set already reflects the new ID.
                if (references != null)
                {
                    foreach (var reference in references.Values)
                    {
                        CommentIDChanged?.Invoke(reference, oldID, newID);
                    }
                }
            }

            public string GetCommentByID(int id)
            {
                CommentsByIDs.TryGetValue(id, out string comment);
                return comment;
            }

            public int? GetIDByComment(string comment)
            {
                if (!idsByComments.TryGetValue(comment, out int result)) return null;
                return result;
            }

            /// <summary>
            /// Returns the assigned ID, or null if the message already exists; a re-added message
            /// is no longer treated as deleted.
            /// </summary>
            public int? AddComment(string message)
            {
                if (!idsByComments.ContainsKey(message))
                {
                    int id = GetFirstAvailableID();
                    availableIDs.Remove(id);
                    CommentsByIDs[id] = message;
                    idsByComments[message] = id;
                    usedIDs.Add(id);
                    DeletedComments.Remove(message);
                    return id;
                }
                return null;
            }

            /// <summary>
            /// Used when loading: it does not touch availableIDs, so CalculateAvailableIDs must run
            /// after all comments are added, and Dictionary.Add throws on a repeated ID or message.
            /// </summary>
            public void AddComment(int id, string message)
            {
                CommentsByIDs.Add(id, message);
                idsByComments.Add(message, id);
                usedIDs.Add(id);
            }

            public void AddReferenceToComment(int id, long objectID, object referenceObject)
            {
                if (!referencesByComments.TryGetValue(id, out Dictionary<long, object> references))
                {
                    references = new Dictionary<long, object>();
                    referencesByComments.Add(id, references);
                }
                // A second reference with the same object ID replaces the first.
                references[objectID] = referenceObject;
            }

            /// <summary>
            /// A null ID, an ID without references, or an unknown object ID all return false.
            /// </summary>
            public bool RemoveReferenceToComment(int? id, long referenceObjectID)
            {
                if (!id.HasValue) return false;
                if (referencesByComments.TryGetValue(id.Value, out Dictionary<long, object> references))
                {
                    return references.Remove(referenceObjectID);
                }
                return false;
            }

            /// <summary>
            /// Walks the IDs in ascending order (CommentsByIDs is sorted) and marks every gap below
            /// the highest ID; for example, IDs {2,5} add 1, 3 and 4.
            /// </summary>
            public void CalculateAvailableIDs()
            {
                int lastID = 0;
                foreach (var commentID in CommentsByIDs.Keys)
                {
                    for (int usedID = lastID + 1; usedID < commentID; usedID++)
                    {
                        availableIDs.Add(usedID);
                    }
                    lastID = commentID;
                }
            }

            /// <summary>
            /// Entries compare equal by LeftFileID alone, and GetHashCode matches that.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is CommentsLibraryEntry other)) return false;
                else return LeftFileID == other.LeftFileID;
            }

            public override int GetHashCode()
            {
                return LeftFileID.GetHashCode();
            }
        }

        public CommentsLibrary()
        {

        }

        public CommentsLibrary(string jsonLibraryString)
        {
            // With date parsing off, date-like message strings stay exactly as written instead of
            // being turned into dates.
            var reader = new JsonTextReader(new StringReader(jsonLibraryString))
            {
                DateParseHandling = DateParseHandling.None
            };
            var jsonLibrary = JArray.Load(reader);
            for (int id = 0; id < jsonLibrary.Count; id++)
            {
                // Each element must be an object with leftFileID and a comments array; a repeated
                // leftFileID throws in AddCommentLibraryEntry.
                var jsonLibraryEntry = (JObject)jsonLibrary[id];
                var leftFileID = (string)jsonLibraryEntry["leftFileID"];
                var commentsLibraryEntry = AddCommentLibraryEntry(leftFileID);
                var jsonComments = (JArray)jsonLibraryEntry["comments"];
                for (int cid = 0; cid < jsonComments.Count; cid++)
                {
                    var jsonComment = (JObject)jsonComments[cid];
                    var commentID = (int)jsonComment["id"];
                    var commentMessage = (string)jsonComment["message"];
                    commentsLibraryEntry.AddComment(commentID, commentMessage);
                }
                // Run after all comments are added so the gaps are worked out against the full set
                // of IDs.
                commentsLibraryEntry.CalculateAvailableIDs();
            }
        }

        /// <summary>
        /// Produces the same shape the JSON constructor reads; comments come out in ascending ID
        /// order.
        /// </summary>
        public JArray ToJSON()
        {
            var result = new JArray();
            foreach (var commentsLibraryEntry in commentLibraryEntries.Values)
            {
                var jsonCommentsLibraryEntry = new JObject();
                jsonCommentsLibraryEntry.Add("leftFileID", commentsLibraryEntry.LeftFileID);
                var jsonComments = new JArray();
                foreach (var commentKVPair in commentsLibraryEntry.CommentsByIDs)
                {
                    var jsonComment = new JObject();
                    jsonComment.Add("id", commentKVPair.Key);
                    jsonComment.Add("message", commentKVPair.Value);
                    jsonComments.Add(jsonComment);
                }
                jsonCommentsLibraryEntry.Add("comments", jsonComments);
                result.Add(jsonCommentsLibraryEntry);
            }
            return result;
        }

        public override string ToString()
        {
            return ToJSON().ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Merges comment libraries of left and right files.
        /// The left library is modified, but the right library comment IDs remain the same
        /// </summary>
        public static void MergeCommentsLibraries(CommentsLibrary leftLibrary, CommentsLibrary rightLibrary, bool transferReferenceLinks, string targetFileID = null)
        {
            // When targetFileID is given, only that file's entry is merged.
            foreach (var leftLibraryEntry in leftLibrary.commentLibraryEntries.Values)
            {
                if (targetFileID != null && leftLibraryEntry.LeftFileID != targetFileID) continue; // This library entry does not correspond to the target file ID
                var rightLibraryEntry = rightLibrary.GetCommentLibraryEntry(leftLibraryEntry.LeftFileID);
                if (rightLibraryEntry == null)
                {
                    rightLibraryEntry = rightLibrary.AddCommentLibraryEntry(leftLibraryEntry.LeftFileID);
                }

                // Maps each left ID to the right ID of the same message; because messages are
                // unique on both sides, no two left IDs map to the same right ID.
                Dictionary<int, int> leftToRightDictionary = new Dictionary<int, int>();
                foreach (var commentByID in leftLibraryEntry.CommentsByIDs)
                {
                    int? rightID = rightLibraryEntry.GetIDByComment(commentByID.Value);
                    if (!rightID.HasValue)
                        rightID = rightLibraryEntry.AddComment(commentByID.Value);
                    leftToRightDictionary.Add(commentByID.Key, rightID.Value);
                }

                // Each pass renumbers one chain or cycle of left IDs and removes those entries
                // from the map.
                while (leftToRightDictionary.Count > 0)
                {
                    var currentEntry = leftToRightDictionary.First();
                    HashSet<int> addedValues = new HashSet<int>();
                    Stack<KeyValuePair<int, int>> cycle = new Stack<KeyValuePair<int, int>>();
                    KeyValuePair<int, int>? additionalChange = null;
                    // While the target ID is still held by another left comment, that comment has
                    // to move first, so the walk follows it; the walk stops at a free target or at
                    // an entry that keeps its ID.
                    while (!leftLibraryEntry.IsIDAvailable(currentEntry.Value) && (currentEntry.Key != currentEntry.Value))
                    {
                        // Reaching a target whose holder is already on the stack closes a cycle.
                        if (addedValues.Contains(currentEntry.Value))
                        {
                            // Breaks the cycle by parking this comment on an ID above both
                            // entries' maximums and recording a later move from there to its real
                            // target; for example, left {1:A, 2:B} against right {1:B, 2:A} moves
                            // B from 2 to 3, then A from 1 to 2, then B from 3 to 1.
                            int newValue = Math.Max(leftLibraryEntry.GetMaximalUsedID(), rightLibraryEntry.GetMaximalUsedID()) + 1;
                            int oldValue = currentEntry.Value;
                            currentEntry = new KeyValuePair<int, int>(currentEntry.Key, newValue);
                            additionalChange = new KeyValuePair<int, int>(newValue, oldValue);
                            break;
                        }
                        cycle.Push(currentEntry);
                        addedValues.Add(currentEntry.Key);
                        currentEntry = new KeyValuePair<int, int>(currentEntry.Value, leftToRightDictionary[currentEntry.Value]);
                    }

                    cycle.Push(currentEntry);
                    // Popping applies the moves from the end of the chain back to its start, so
                    // each target is already free when it is used; the parked move runs last.
                    while (cycle.Count > 0 || additionalChange != null)
                    {
                        int cycleCount = cycle.Count;
                        currentEntry = cycleCount > 0? cycle.Pop() : additionalChange.Value;
                        if (cycleCount == 0) additionalChange = null;
                        leftLibraryEntry.ChangeCommentID(currentEntry.Key, currentEntry.Value);
                        leftToRightDictionary.Remove(currentEntry.Key);
                        // References are not handed over while a comment sits on the parking ID;
                        // they move once it reaches its final ID.
                        if (transferReferenceLinks && !(additionalChange.HasValue && additionalChange.Value.Key == currentEntry.Value))
                        {
                            var refByComment = leftLibraryEntry.GetReferencesByCommentID(currentEntry.Value);
                            if (refByComment != null)
                            {
                                // Iterates over a copy because RemoveReferenceToComment changes
                                // the live dictionary, which would break the enumeration.
                                var oldRefByComment = new Dictionary<long, object>(refByComment);
                                foreach (var spreadSheetComment in oldRefByComment.Values)
                                {
                                    // Only MismatchesProfileParser.Comment references are moved;
                                    // any other reference object stays with the left entry.
                                    if (!(spreadSheetComment is MismatchesProfileParser.Comment comment)) continue;
                                    if (comment.CurrentCommentsLibraryEntry == leftLibraryEntry)
                                    {
                                        comment.CurrentCommentsLibraryEntry = rightLibraryEntry;
                                    }
                                    else
                                    {
                                        comment.PriorCommentsLibraryEntry = rightLibraryEntry;
                                    }

                                    // The reference is filed under the same ID on the right, which
                                    // now matches the left ID.
                                    rightLibraryEntry.AddReferenceToComment(currentEntry.Value, comment.ObjectReferenceID, spreadSheetComment);
                                    leftLibraryEntry.RemoveReferenceToComment(currentEntry.Value, comment.ObjectReferenceID);
                                }
                            }
                        }
                    }
                }

                // Messages deleted on the left are deleted from the right by text, which raises
                // the right entry's CommentIDChanged with a null ID for any references it holds.
                foreach (var deletedComment in leftLibraryEntry.DeletedComments)
                {
                    rightLibraryEntry.DeleteComment(deletedComment);
                }
            }
        }
    }
}
