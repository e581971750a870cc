/*
 * Contract a plugin implements: identifying metadata plus lifecycle hooks, where OnCreate receives
 * the host object and a location.
 */
using System;

namespace SELRODEX.Kaluza.Plugin
{
    /// <summary>
    /// 插件接口
    /// </summary>
    public interface IPlugin
    {
        string ID { get;  }
        string Name { get;  }
        string Description { get;  }
        string Location { get; set; }
        string Version { get;  }
        string Type { get; }
        bool OnCreate(object host, string location);
        bool OnDestroy();
        bool OnDeactive();
    }
}
