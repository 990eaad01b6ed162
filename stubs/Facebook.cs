// Stand-in for the Facebook SDK (Facebook.Unity, a sign-in service): Init succeeds only while the
// device is online; the log-in grants what is asked and calls back; share, request and invite print
// what they would send. No access token is kept between launches.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public interface IResult
    {
    }

    public static class FB
    {
        private class Result : IResult
        {
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get; private set; }

        public static void Init()
        {
            IsInitialized = Application.internetReachability != NetworkReachability.NotReachable;
            IsLoggedIn = false;
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<IResult> callback)
        {
            Console.WriteLine("Facebook log-in grants " + string.Join(", ", permissions));
            IsLoggedIn = true;
            callback(new Result());
        }

        public static void LogOut()
        {
            IsLoggedIn = false;
        }

        public static void ShareLink(Uri contentURL)
        {
            Console.WriteLine("Facebook shares " + contentURL);
        }

        public static void AppRequest(string message)
        {
            Console.WriteLine("Facebook requests " + message);
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl)
            {
                Console.WriteLine("Facebook invites " + appLinkUrl);
            }
        }
    }
}
