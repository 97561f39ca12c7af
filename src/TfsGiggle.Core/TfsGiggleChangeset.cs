/*
 * Carries one changeset hit in a search result, identified by its Id together with its collection
 * id. Equality, hashing and the == and != operators compare only those two fields, so Committer
 * and Comment never affect matching, and the struct can serve as its own IEqualityComparer.
 */
using System;
using System.Collections.Generic;

namespace TfsGiggle.Core
{
    [Serializable]
    public struct TfsGiggleChangeset : IEqualityComparer<TfsGiggleChangeset>
    {
        public string TeamProjectCollectionId;

        public int Id { get; set; }
        public string Committer { get; set; }
        public string Comment { get; set; }

        public bool Equals(TfsGiggleChangeset x, TfsGiggleChangeset y)
        {
            return x.Id == y.Id && x.TeamProjectCollectionId == y.TeamProjectCollectionId;
        }

        public int GetHashCode(TfsGiggleChangeset obj)
        {
            // The collection id's hash times 31 plus the Id, built from the same two fields Equals
            // compares, so equal values hash alike.
            return obj.TeamProjectCollectionId.GetHashCode() * 31 + obj.Id.GetHashCode();
        }

        public override int GetHashCode()
        {
            return GetHashCode(this);
        }

        public static bool operator ==(TfsGiggleChangeset x, TfsGiggleChangeset y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(TfsGiggleChangeset x, TfsGiggleChangeset y)
        {
            return !(x.Equals(y));
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            var p = (TfsGiggleChangeset)obj;
            if (p.Id == this.Id && p.TeamProjectCollectionId == this.TeamProjectCollectionId) return true;
            return false;
        }
    }
}
