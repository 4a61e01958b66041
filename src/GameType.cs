/*
 * Defines slash-prefixed string constants that the region label groups as WebSocket types. Because
 * they are const, each value is copied into the code that uses it, so a changed string takes
 * effect there only after that code is rebuilt.
 */
namespace MiraTra
{
    public static class GameType
    {

        #region WebSocket 比赛类型 ==> toJoin  =========================================== 👇

        /// <summary>
        /// Every value in this class starts with a slash, and all twenty-five values are distinct.
        /// </summary>
        public const string Received = "/received";
        public const string Sync = "/sync";
        public const string Reload = "/reload";
        public const string Chat = "/chat";
        public const string UpdateSync = "/update-sync";
        public const string Rtc = "/rtc";
        public const string CreateCancel = "/create-cancel";

        public const string Create = "/create";
        public const string UpdateMotion = "/update-motion";
        public const string Start = "/start";
        public const string JoinCancel = "/join-cancel";
        public const string Join = "/join";

        /// <summary>
        /// Scene and Scenes, and OpenUrl and WebOpenUrl, differ only by a trailing letter or a
        /// prefix, so each string must be matched exactly.
        /// </summary>
        public const string Hub = "/hub";
        public const string Scene = "/scene";
        public const string MotionScene = "/motion-scene";
        public const string CreateLocal = "/create-local";
        public const string OpenUrl = "/open-url";
        public const string UserData = "/user-data";
        public const string AskInit = "/ask-init";
        public const string WebOpenUrl = "/web-open-url";
        public const string Packages = "/packages";
        public const string CheckPackages = "/check-packages";

        public const string Scenes = "/scenes";
        public const string SetAtomInfo = "/set-atom-info";

        public const string PlayingConfig = "/playing-config";
        #endregion WebSocket 比赛类型  ================================================ 👆


    }
}
