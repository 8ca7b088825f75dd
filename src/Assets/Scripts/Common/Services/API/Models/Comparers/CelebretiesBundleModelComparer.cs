using System.Collections.Generic;

namespace Assets.Scripts.Common.Services.API.Models.Comparers
{
    /// <summary>
    /// Treats bundles as equal when their Id values match.
    /// </summary>
    public class CelebretiesBundleModelComparer : IEqualityComparer<CelebretiesBundleModel>
    {
        public bool Equals(CelebretiesBundleModel x, CelebretiesBundleModel y)
        {
            // Same reference, including both null, counts as equal.
            if (System.Object.ReferenceEquals(x, y))
                return true;

            // Exactly one null is never equal.
            if (x is null || y is null)
                return false;

            return x.Id.Equals(y.Id);
        }

        public int GetHashCode(CelebretiesBundleModel obj)
        {
            // Only the Id goes in, as in Equals, so equal bundles hash alike.
            return obj.Id.GetHashCode();
        }
    }
}
