/*
 * CatWorld is a plain-class singleton that CatWorldBehaviour drives each frame with
 * Time.deltaTime. PureGameCode reaches the same lazily created instance through PureSingleton.Get.
 */
using Quavarel.Core;
using UnityEngine;

namespace Catastrophe
{
    public class CatWorld : PureSingleton<CatWorld>, ISingleton
    {
        public void Update(float deltaTime)
        {
            KoLogger.Debug("hello " + deltaTime);
        }

        public void DoSomeGameStuff()
        {
            
        }
    }
    
    public class CatWorldBehaviour : Quavarel.Unity.SingletonBehaviour<CatWorld>
    {}


    public class PureGameCode
    {
        void MainLoop()
        {
            PureSingleton<CatWorld>.Get.DoSomeGameStuff();
        } 
    }
}
