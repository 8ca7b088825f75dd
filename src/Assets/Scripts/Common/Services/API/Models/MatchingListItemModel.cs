using UnityEngine;

namespace Assets.Scripts.Common.Services.API.Models
{
    /// <summary>
    /// Row data for the matching list, built in code rather than from JSON.
    /// </summary>
    public class MatchingListItemModel
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string SignName { get; set; }
        public string AddedByWhat { get; set; }
        public string AvatarUrl { get; set; }
        public Texture2D AvatarImage { get; set; }
        public float Percentages { get; set; }
        public bool IsTop { get; set; }
        public string FullName => FirstName + " " + LastName;
        /// <summary>
        /// The leading "" makes this string concatenation; char + char would add the two as
        /// numbers. A missing first or last name leaves a space in its place.
        /// </summary>
        public string Initials => "" + (!string.IsNullOrEmpty(FirstName) ? FirstName[0] : ' ') + (LastName != null && LastName != "" ? LastName[0] : ' ');
    }
}
