/*
 * Compile-time settings shared across the namespace; UpdateInterval and Ctx are static fields, not
 * constants, so other code can reassign them at run time.
 */
using UnityEngine;
 
namespace MiraTra {
   internal static class Const {
       public const bool Debug = false;
       public const string Ver = "38";
       public const string Domain = "https://sync-service.example";
       public const bool ShouldDestroy = false;
       public const float _localCanvasScale = 0.003f;
       public const string AppName = "MiraTraApp";
       public const int LobbyIdx = 2;
       public static int UpdateInterval = 50;
       public static string Ctx = "1";
   }
}
