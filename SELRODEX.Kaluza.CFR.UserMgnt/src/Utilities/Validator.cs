/*
 * Checks user input and account settings. Each Validate method returns a message from Resources
 * when the value is rejected, or string.Empty when it is accepted, so an empty result means valid.
 * The two Check methods throw ArgumentException instead of returning a message.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Utilities
{
    public sealed class Validator
    {
        public static string ValidateUserName(string username)
        {
            if (string.IsNullOrWhiteSpace(username)) 
            {
                return Resources.UserNameCannotBeNullOrOnlyWhiteSpace;
            }

            // This check is reached only for names with visible text, and it tests only the space
            // character, so "ab cd" fails here.
            if (username.Contains(" "))
            {
                return Resources.UserNameCannotContainWhiteSpace;
            }

            return string.Empty;
        }

        public static string ValidateFullName(string fullName)
        {
            if (string.IsNullOrWhiteSpace(fullName)) 
            {
                return Resources.UserFullNameCannotBeNullOrOnlyWhiteSpace;
            }

            return string.Empty;
        }

        public static string ValidatePassword(string password)
        {
            // Only the length is tested: a null, empty or five-character password fails, while six
            // spaces pass.
            if (string.IsNullOrEmpty(password) || password.Length < 6)
            {
                return Resources.PasswordCannontBeShorterThanSix;
            }

            return string.Empty;
        }

        public static string ValidatePasswordExpiredDays(int days)
        {
            if (days <= 0)
            {
                return Resources.ValueShouldBeGreaterThanZero;
            }

            return string.Empty;
        }

        public static string ValidatePasswordExpiredReminderDays(int PasswordExpiredReminderDays, int PasswordExpiredDays)
        {
            // The 1 to 90 range is checked before the comparison. (95, 200) reports the range
            // message, (30, 20) passes the range and then fails because the reminder days exceed
            // the expiry days, and (20, 20) passes.
            if (PasswordExpiredReminderDays < 1 || PasswordExpiredReminderDays > 90)
            {
                return string.Format(Resources.ValueShouldBeBetweenValue1AndValue2, 1, 90);
            }

            if (PasswordExpiredReminderDays > PasswordExpiredDays)
            {
                return Resources.DaysNotifyNotMoreThanExpire;
            }

            return string.Empty;
        }

        public static string ValidateMaxLoginAttemptsTimes(int MaxLoginAttemptsTimes)
        {
            // Both limits are inclusive: 3 and 10 pass, while 2 and 11 fail.
            if (MaxLoginAttemptsTimes < 3 || MaxLoginAttemptsTimes > 10)
            {
                return string.Format(Resources.ValueShouldBeBetweenValue1AndValue2, 3, 10);
            }

            return string.Empty;
        }

        public static string ValidateMLockOutTime(int LockOutTime)
        {
            // Same inclusive pattern, from 15 to 1440, reported with the same range message.
            if (LockOutTime < 15 || LockOutTime > 1440)
            {
                return string.Format(Resources.ValueShouldBeBetweenValue1AndValue2, 15, 1440);
            }

            return string.Empty;
        }


        /// <summary>
        /// Unlike the Validate methods, these guard arguments by throwing, with variableName as the
        /// exception's parameter name. Zero fails CheckPositive but passes CheckNonNegative.
        /// </summary>
        public static void CheckPositive(long value, string variableName)
        {
            if (value <= 0)
            {
                throw new ArgumentException(Resources.ExceptionArgumentNotPositive, variableName);
            }
        }

        public static void CheckNonNegative(long value, string variableName)
        {
            if (value < 0)
            {
                throw new ArgumentException(Resources.ExceptionArgumentNegative, variableName);
            }
        }
    }
}
