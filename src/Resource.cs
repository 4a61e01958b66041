namespace MiraTra
{
    public static class Resource
    {
        /// <summary>
        /// The scene read for any path in the plugin's own packages: one Person avatar. Single quotes
        /// stand in for double quotes, as in EmbodyUtils.
        /// </summary>
        public static readonly string MainScene = @"
            { 
               'atoms' : [ 
                  { 
                     'id' : 'Person', 
                     'type' : 'Person', 
                     'on' : 'true', 
                     'storables' : [ 
                        { 
                           'id' : 'control', 
                           'position' : { 'x' : '0', 'y' : '0', 'z' : '0' }, 
                           'rotation' : { 'x' : '0', 'y' : '0', 'z' : '0' }
                        }, 
                        { 
                           'id' : 'geometry', 
                           'character' : 'Female 1'
                        }, 
                        { 
                           'id' : 'PluginManager', 
                           'plugins' : { 
                           }
                        }
                     ]
                  }
               ]
            }
            ".Replace("'", "\"");
    }
}
