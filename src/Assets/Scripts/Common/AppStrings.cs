/*
 * Holds shared string keys for events, stored values and HTTP headers, plus static helpers for
 * date and time pickers, zodiac signs and list shuffling. Month and sign display names are looked
 * up in LocalizationService with keys built as "Month_" + number and "Zodiac_" + capitalized sign
 * name. GetZodiacSign maps a date to a sign by checking fixed day ranges in order. It returns
 * either a fixed lowercase name or the localized text. GetSignBirtdaysPeriod goes the other way,
 * turning a capitalized sign name into a formatted date range built from the same localized month
 * names.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Common
{
    public static class AppStrings
    {
        /// <summary>
        /// The constant names do not match their values (for example PROFILE_FILLED_EVENT_KEY is
        /// "add_reg_data"), so match logged events by value.
        /// </summary>
        public const string REGISTRATION_EVENT_KEY = "registration";
        public const string PROFILE_FILLED_EVENT_KEY = "add_reg_data";
        public const string INVITE_FRIEND_EVENT_KEY = "invite_friend";
        public const string FREE_BUNDLE_MATCHED_EVENT_KEY = "free_puck_matching";
        public const string PAYED_BUNDLE_MATCHED_EVENT_KEY = "active_puck_matching";
        public const string ADDED_PERSON_MANUALLY_EVENT_KEY = "sub_addpersonaldata";

        public const string SUBSCRIBE_ADDED_SECOND_PERSON_DATA_DURING_REGISTRATION_EVENT_KEY =
            "sub_2nd_type";

        public const string SUBSCRIBE_IN_SETTINGS_EVENT_KEY = "sub_settings";
        public const string FIRST_OPEN_EVENT_KEY = "first_open";
        public const string PAYED_BUNDLE_SUBSCRIPTION_EVENT_KEY = "sub_pack_matchall";

        public const string AVATAR_SKIPED_KEY = "avatar_skiped";

        /// <summary>
        /// Unlike the keys above, these two use their own constant names as values.
        /// </summary>
        public const string AF_OPEN_ATTRIBUTION_DATA_KEY = "AF_OPEN_ATTRIBUTION_DATA_KEY";
        public const string AF_CONVERSION_DATA_KEY = "AF_CONVERSION_DATA_KEY";

        public const string AUTH_INFO_KEY = "authInfo";
        public const string AUTHORIZATION_HEADER_KEY = "Authorization";
        public const string CONTENT_TYPE_HEADER_KEY = "Content-Type";
        public const string CONTENT_TYPE_JSON = "application/json";
        public const string FROM_SIGN_UP_KEY = "fromSignUp";
        public const string LAST_SCREEN_KEY = "LastScreen";

        /// <summary>
        /// Builds the lookup key from the number as given, e.g. 3 gives "Month_3"; there is no
        /// range check, so callers are expected to pass 1 to 12.
        /// </summary>
        public static string GetMonthNameByNumber(int monthNumber)
        {
            return LocalizationService.Instance.GetTextByKey("Month_" + monthNumber);
        }

        public static string[] GetMonthsNames()
        {
            var months = new string[12];

            for (int i = 1; i <= 12; i++)
            {
                // Month i goes to index i - 1, so index 0 holds the name for month 1.
                months[i - 1] = GetMonthNameByNumber(i);
            }

            return months;
        }

        /// <summary>
        /// Always returns 1 through 31 whatever the month, so a picker built from it can offer day
        /// 31 for a 30-day month.
        /// </summary>
        public static int[] GetDays()
        {
            var days = new int[31];

            for (var i = 0; i < 31; i++)
            {
                days[i] = i + 1;
            }

            return days;
        }

        public static int[] GetYears()
        {
            // The length is the current year minus 1917, one slot for each year from 1918 through
            // the current year inclusive; year i is stored at index i - 1918.
            var years = new int[DateTime.Now.Year - 1917];

            for (var i = 1918; i <= DateTime.Now.Year; i++)
            {
                years[i - 1918] = i;
            }

            return years;
        }

        public static int[] GetHours()
        {
            // Thirteen values, 0 through 12 inclusive.
            var years = new int[13];

            for (var i = 0; i <= 12; i++)
            {
                years[i] = i;
            }

            return years;
        }

        public static int[] GetMinutes()
        {
            // Sixty values, 0 through 59.
            var years = new int[60];

            for (var i = 0; i <= 59; i++)
            {
                years[i] = i;
            }

            return years;
        }

        private static string GetZodiacNameByKey(string key)
        {
            return LocalizationService.Instance.GetTextByKey("Zodiac_" + key);
        }

        public static string GetZodiacSign(DateTime date, bool isLocale = true)
        {
            // The ranges are tested top to bottom and the first match wins. Cancer and Leo both
            // accept July 22, so that date returns Cancer. Capricorn has no test of its own and is
            // the fallback for December 23 through January 20; for example, December 22 is
            // Sagittarius and December 23 falls through to Capricorn.
            if ((date.Month == 3 && date.Day >= 21) || (date.Month == 4 && date.Day <= 20))
            {
                // With isLocale false the result is a fixed lowercase name, not the capitalized
                // key used for localization.
                if (!isLocale) return "aries";
                return GetZodiacNameByKey("Aries");
            }

            if ((date.Month == 4 && date.Day >= 21) || (date.Month == 5 && date.Day <= 21))
            {
                if (!isLocale) return "taurus";
                return GetZodiacNameByKey("Taurus");
            }

            if ((date.Month == 5 && date.Day >= 22) || (date.Month == 6 && date.Day <= 21))
            {
                if (!isLocale) return "gemini";
                return GetZodiacNameByKey("Gemini");
            }

            if ((date.Month == 6 && date.Day >= 22) || (date.Month == 7 && date.Day <= 22))
            {
                if (!isLocale) return "cancer";
                return GetZodiacNameByKey("Cancer");
            }

            if ((date.Month == 7 && date.Day >= 22) || (date.Month == 8 && date.Day <= 21))
            {
                if (!isLocale) return "leo";
                return GetZodiacNameByKey("Leo");
            }

            if ((date.Month == 8 && date.Day >= 22) || (date.Month == 9 && date.Day <= 23))
            {
                if (!isLocale) return "virgo";
                return GetZodiacNameByKey("Virgo");
            }

            if ((date.Month == 9 && date.Day >= 24) || (date.Month == 10 && date.Day <= 23))
            {
                if (!isLocale) return "libra";
                return GetZodiacNameByKey("Libra");
            }

            if ((date.Month == 10 && date.Day >= 24) || (date.Month == 11 && date.Day <= 22))
            {
                if (!isLocale) return "scorpio";
                return GetZodiacNameByKey("Scorpio");
            }

            if ((date.Month == 11 && date.Day >= 23) || (date.Month == 12 && date.Day <= 22))
            {
                if (!isLocale) return "sagittarius";
                return GetZodiacNameByKey("Sagittarius");
            }

            if ((date.Month == 1 && date.Day >= 21) || (date.Month == 2 && date.Day <= 19))
            {
                if (!isLocale) return "aquarius";
                return GetZodiacNameByKey("Aquarius");
            }

            if ((date.Month == 2 && date.Day >= 20) || (date.Month == 3 && date.Day <= 20))
            {
                if (!isLocale) return "pisces";
                return GetZodiacNameByKey("Pisces");
            }

            // Reached only by dates no range above matched.
            if (!isLocale) return "capricorn";
            return GetZodiacNameByKey("Capricorn");
        }

        private static string GetFormatedSignPeriod(int startDay, int startMonthNumber, int endDay,
            int endMonthNumber)
        {
            // Produces "startDay MonthName - endDay MonthName" with localized month names; for
            // example, (21, 3, 20, 4) gives "21 " + text for "Month_3" + " - 20 " + text for
            // "Month_4".
            return
                $"{startDay} {GetMonthNameByNumber(startMonthNumber)} - {endDay} {GetMonthNameByNumber(endMonthNumber)}";
        }

        /// <summary>
        /// Getting zodiac birthdays period by its sign name.
        /// </summary>
        /// <param name="signName">Non localized sign name.</param>
        /// <returns>Formated zodiac period.</returns>
        public static string GetSignBirtdaysPeriod(string signName)
        {
            // The comparisons are case-sensitive against capitalized names, so the lowercase
            // output of GetZodiacSign(date, false), e.g. "aries", matches none of them and returns
            // the Capricorn period. A null signName throws here.
            if (signName.Equals("Aries"))
            {
                return GetFormatedSignPeriod(21, 3, 20, 4);
            }

            if (signName.Equals("Taurus"))
            {
                return GetFormatedSignPeriod(21, 4, 21, 5);
            }

            if (signName.Equals("Gemini"))
            {
                return GetFormatedSignPeriod(22, 5, 21, 6);
            }

            if (signName.Equals("Cancer"))
            {
                return GetFormatedSignPeriod(22, 6, 22, 7);
            }

            if (signName.Equals("Leo"))
            {
                return GetFormatedSignPeriod(23, 7, 21, 8);
            }

            if (signName.Equals("Virgo"))
            {
                return GetFormatedSignPeriod(22, 8, 23, 9);
            }

            if (signName.Equals("Libra"))
            {
                return GetFormatedSignPeriod(24, 9, 23, 10);
            }

            if (signName.Equals("Scorpio"))
            {
                return GetFormatedSignPeriod(24, 10, 22, 11);
            }

            if (signName.Equals("Sagittarius"))
            {
                return GetFormatedSignPeriod(23, 11, 22, 12);
            }

            if (signName.Equals("Aquarius"))
            {
                return GetFormatedSignPeriod(21, 1, 19, 2);
            }

            if (signName.Equals("Pisces"))
            {
                return GetFormatedSignPeriod(20, 2, 20, 3);
            }

            // Any name not matched above, including "Capricorn" and unknown strings, gets December
            // 23 to January 20.
            return GetFormatedSignPeriod(23, 12, 20, 1);
        }

        /// <summary>
        /// Fisher–Yates shuffle in place: it walks from the last index down and swaps each position
        /// i with a random index from 0 to i. Lists with zero or one element are left unchanged. A
        /// new Random is created on every call.
        /// </summary>
        public static void Shuffle<T>(this List<T> list)
        {
            var rng = new Random();
            for (var i = list.Count - 1; i > 0; i--)
            {
                // The upper bound of Next is exclusive, so i + 1 lets k equal i, which leaves that
                // element in place.
                var k = rng.Next(0, i + 1);
                var value = list[k];
                list[k] = list[i];
                list[i] = value;
            }
        }
    }
}
