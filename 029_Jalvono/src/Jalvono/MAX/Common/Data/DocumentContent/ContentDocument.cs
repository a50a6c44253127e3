/*
 * Holds the tree of content sections of a design document and records a section's current
 * activity. UpdateSection finds the section by RecId with a depth-first search over
 * ContentSections and each section's Children. It then sets the section's Index and replaces its
 * CurrentActivityInfo with a new object built from the arguments.
 */
using System;
using System.Collections.Generic;
using Jalvono.MAX.Common.Data.Activity;
using Jalvono.MAX.Common.DataModel;

namespace Jalvono.MAX.Common.Data.DocumentContent
{
    /// <summary>
    /// The content sections of a design document.
    /// </summary>
    [Serializable]
    public class ContentDocument
    {
        public List<ContentSection> ContentSections { get; set; } = new List<ContentSection>();

        /// <summary>
        /// Records on the section with the given id who now holds it, why, and in which state.
        /// Does nothing when the document has no such section.
        /// </summary>
        public void UpdateSection(Guid id, string userName, string userEmail, string reason, bool locked, int index, ActivityState state, OperationType operationType, ProgressionStatus status)
        {
            ContentSection section = Find(this.ContentSections, id);
            if (section == null)
            {
                return;
            }

            section.Index = index;
            // Replaces the activity info instead of merging, so earlier activity fields are
            // dropped. LockedByUserName is set only when locked is true, so locked=false leaves it
            // null even if a userName is given.
            section.CurrentActivityInfo = new ContentActivityInfo
            {
                EntityId = id.ToString(),
                Description = reason,
                UserName = userName,
                UserEmail = userEmail,
                IsEntityLocked = locked,
                LockedByUserName = locked ? userName : null,
                ActivityState = state,
                OperationType = operationType,
                ProgressionStatus = status
            };
        }

        private static ContentSection Find(IEnumerable<ContentSection> sections, Guid id)
        {
            // A null Children list ends the search on that branch.
            if (sections == null)
            {
                return null;
            }

            // The search is pre-order: a parent is checked before its children, and if ids repeat,
            // the first match in list order wins.
            foreach (ContentSection section in sections)
            {
                if (section.RecId == id)
                {
                    return section;
                }

                ContentSection child = Find(section.Children, id);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }
    }
}
