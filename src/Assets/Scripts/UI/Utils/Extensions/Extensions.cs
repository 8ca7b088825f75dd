using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.UI.Utils.Extensions
{
    public static class TransformExtensions
    {
        public static void RemoveChildren(this Transform transform)
        {
            foreach (Transform child in transform)
            {
                // Detached first, so childCount is right in the same frame.
                child.SetParent(null);
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        public static void RemoveChildren<T>(this Transform transform) where T : Component => transform.RemoveChildren<T>(_ => true);

        public static void RemoveChildren<T>(this Transform transform, Func<T, bool> predicate) where T : Component
        {
            foreach (Transform child in transform)
            {
                var component = child.GetComponents<T>().FirstOrDefault();
                if (component == null || !predicate(component)) continue;
                child.SetParent(null);
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        public static int CountChildren<T>(this Transform transform) where T : Component =>
            transform.Cast<Transform>().Count(child => child.GetComponents<T>().Length > 0);

        public static void ActivateChildren<T>(this Transform transform) where T : Component
        {
            foreach (Transform child in transform)
                if (child.GetComponents<T>().Length > 0) child.gameObject.SetActive(true);
        }
    }

    public static class StringExtensions
    {
        public static string CutIfGreaterThen(this string text, int maxLength) =>
            text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength) + "...";
    }

    public static class DateTimeExtensions
    {
        /// <summary>The timestamp is in milliseconds, as chat messages carry it; the result is UTC.</summary>
        public static DateTime UnixTimeStampToDateTime(this long unixTimeStamp) =>
            new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(unixTimeStamp);

        public static bool IsToday(this DateTime date) => date.Date == DateTime.Today;

        public static int GetIso8601WeekOfYear(this DateTime date) => ISOWeek.GetWeekOfYear(date);
    }

    public static class CollectionExtensions
    {
        public static int IndexOf<T>(this IEnumerable<T> collection, Func<T, bool> predicate)
        {
            var index = 0;
            foreach (var item in collection)
            {
                if (predicate(item)) return index;
                index++;
            }
            return -1;
        }

        public static Dictionary<string, string> GetQueryParams(this Uri uri) =>
            uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .GroupBy(pair => Uri.UnescapeDataString(pair[0]))
                .ToDictionary(g => g.Key, g => g.Last().Length > 1 ? Uri.UnescapeDataString(g.Last()[1].Replace('+', ' ')) : string.Empty);

        public static void SafeInvoke(this Action action) => action?.Invoke();
    }

    public static class SafetyAction
    {
        public static void SafeInvoke<T>(Action<T> action, T arg) => action?.Invoke(arg);
    }
}
