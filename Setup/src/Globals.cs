/*
 * Static licence email, key and expiry shared by the login and manage pages.
 */
using System;

namespace Setup
{
    public class Globals
    {
        public static string Email;

        public static string LicenceKey;

        public static DateTime ExpiryDate;

        public Globals()
        {
        }

    }
}
