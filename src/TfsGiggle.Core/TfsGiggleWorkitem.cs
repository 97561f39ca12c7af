/*
 * Carries one work item hit in a search result, identified by its Id together with its collection
 * id. Equality, hashing and the == and != operators compare only those two fields, so Title never
 * affects matching, and the struct can serve as its own IEqualityComparer.
 */
using System;
using System.Collections.Generic;

namespace TfsGiggle.Core
{
    [Serializable]
    public struct TfsGiggleWorkitem : IEqualityComparer<TfsGiggleWorkitem>
    {
        public string TeamProjectCollectionId;

        public int Id { get; set; }
        public string Title { get; set; }

        public bool Equals(TfsGiggleWorkitem x, TfsGiggleWorkitem y)
        {
            return x.Id == y.Id && x.TeamProjectCollectionId == y.TeamProjectCollectionId;
        }
        public int GetHashCode(TfsGiggleWorkitem obj)
        {
            // The collection id's hash times 31 plus the Id, matching the fields Equals compares.
            return obj.TeamProjectCollectionId.GetHashCode() * 31 + obj.Id.GetHashCode();
        }
        public override int GetHashCode()
        {
            return GetHashCode(this);
        }
        public static bool operator ==(TfsGiggleWorkitem x, TfsGiggleWorkitem y)
        {
            return x.Equals(y);
        }
        public static bool operator !=(TfsGiggleWorkitem x, TfsGiggleWorkitem y)
        {
            return !(x.Equals(y));
        }
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            var p = (TfsGiggleWorkitem)obj;
            if (p.Id == this.Id && p.TeamProjectCollectionId == this.TeamProjectCollectionId) return true;
            return false;
        }
    }
}
