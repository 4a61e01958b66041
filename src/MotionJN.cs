/*
 * A plain data holder for a motion with a type, chat id, url and thumbnail; the nested Type class
 * supplies the type strings "create" and "join".
 */
using System;

namespace MiraTra
{
    public class MotionJN
    {
        public static class Type {
            public static string Create { get { return "create"; } }
            public static string Join { get { return "join"; } }
        }
        public string type { get; set; }
        public string chatId { get; set; }
        public string url {get;set;}

        public string thumbnail {get;set;}
    }
}
