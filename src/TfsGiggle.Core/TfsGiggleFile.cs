/*
 * Carries one file hit in a search result, identified by its Name together with its collection id.
 * Equality, hashing and the == and != operators compare only those two fields, and the struct can
 * serve as its own IEqualityComparer.
 */
using System;
using System.Collections.Generic;

namespace TfsGiggle.Core
{
    [Serializable]
    public struct TfsGiggleFile : IEqualityComparer<TfsGiggleFile>
    {
        public string TeamProjectCollectionId;

        public string Name { get; set; }
        public int NumberOfChangesets { get; set; }
        public int NumberOfWorkitems { get; set; }

        public bool Equals(TfsGiggleFile x, TfsGiggleFile y)
        {
            return x.Name == y.Name && x.TeamProjectCollectionId == y.TeamProjectCollectionId;
        }
        public int GetHashCode(TfsGiggleFile obj)
        {
            // Combines the collection id's hash times 31 with the Name's hash, so two entries with
            // the same Name and collection but different counts compare and hash equal.
            return obj.TeamProjectCollectionId.GetHashCode() * 31 + obj.Name.GetHashCode();
        }
        public override int GetHashCode()
        {
            return GetHashCode(this);
        }
        public static bool operator ==(TfsGiggleFile x, TfsGiggleFile y)
        {
            return x.Equals(y);
        }
        public static bool operator !=(TfsGiggleFile x, TfsGiggleFile y)
        {
            return !(x.Equals(y));
        }
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            var p = (TfsGiggleFile)obj;
            if (p.Name == this.Name && p.TeamProjectCollectionId == this.TeamProjectCollectionId) return true;
            return false;
        }

    }
}
