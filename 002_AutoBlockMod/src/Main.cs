/*
 * Loads the settings from the mod's config file once when the module loads, then runs the
 * auto-block switch on every application tick.
 */
using System.Reflection;
using AutoBlockMod.Mods;
using TaleWorlds.MountAndBlade;

namespace AutoBlockMod;

public class Main : MBSubModuleBase
{
    protected override void OnSubModuleLoad()
    {
        base.OnSubModuleLoad();
        Settings.Initialize(Assembly.GetExecutingAssembly());
    }

    protected override void OnApplicationTick(float deltaTime)
    {
        base.OnApplicationTick(deltaTime);
        AutoBlock.Execute(deltaTime);
    }
}
