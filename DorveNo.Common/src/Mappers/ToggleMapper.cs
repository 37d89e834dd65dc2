/*
 * Gender toggles use 0 for none, 1 for male and 2 for female; the two-factor toggle uses 1 for off
 * and 2 for on.
 */
using System;
using DorveNo.DataTransferObjects.DTO;

namespace DorveNo.Common.Mappers
{
    /// <summary>
    /// Mapper for the Togle control
    /// </summary>
    public static class ToggleMapper
    {
        /// <summary>
        /// Case-insensitive: "MALE" gives 1; null, empty or any other text gives 0.
        /// </summary>
        public static int GetToggleGenderValueFromString(string gender)
        {
            int checkedButton = 0;

            if (string.IsNullOrEmpty(gender))
            {
                checkedButton = 0;
            }
            else if ("male" == gender.ToLower())
            {
                checkedButton = 1;
            }
            else if ("female" == gender.ToLower())
            {
                checkedButton = 2;
            }

            return checkedButton;
        }

        /// <summary>
        /// Exact, case-sensitive match, so "male" gives 0 here although the string overload gives
        /// 1.
        /// </summary>
        public static int GetToggleGenderValueFromProfile(LorreVikProfile _customer)
        {
            int checkedButton = 0;

            if (string.IsNullOrEmpty(_customer.Gender))
            {
                checkedButton = 0;
            }
            else if ("Male" == _customer.Gender)
            {
                checkedButton = 1;
            }
            else if ("Female" == _customer.Gender)
            {
                checkedButton = 2;
            }
            return checkedButton;
        }

        /// <summary>
        /// Returns "Male" or "Female" for 1 or 2 without touching the profile. For 0 it clears
        /// _customer.Gender and returns null; any other value returns null and leaves the profile
        /// unchanged.
        /// </summary>
        public static string GetProfileGenderValueFromToggle(LorreVikProfile _customer, int GenderValue)
        {
            string gender = null;
            if (GenderValue == 0)
            {
                _customer.Gender = null;
            }
            else if (GenderValue == 1)
            {
                gender = "Male";
            }
            else if (GenderValue == 2)
            {
                gender = "Female";
            }
            return gender;
        }

        /// <summary>
        /// Never returns 0: a profile without two-factor maps to 1.
        /// </summary>
        public static int GetToggleTwoFactorValueFromProfile(LorreVikProfile _customer)
        {
            int checkedButton = 1;

            if (_customer.TwoFactorEnabled)
            {
                checkedButton = 2;
            }

            return checkedButton;
        }

        /// <summary>
        /// Any value other than 2, including 0, maps to false.
        /// </summary>
        public static bool GetProfileTwoFactorValueFromToggle(int TwoFactor)
        {
            if (TwoFactor == 1)
            {
                return false;
            }
            else if (TwoFactor == 2)
            {
                return true;
            }
            return false;
        }
    }
}
