/*
 * Lets static code start coroutines by running them on a hidden singleton behaviour that only this
 * class can reach.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

namespace GalnoVo.Util
{
    public static class CoroutineExtensions
    {
        private sealed class GlobalObject : GlobalSingletonBehaviour<GlobalObject>
        {

        }

        private static void InitGlobalObject()
        {
            // This is set on every call, so the object stays hidden and is not saved with scenes.
            GlobalObject.I.hideFlags = HideFlags.HideAndDontSave;
        }

        /// <summary>
        /// Запуск корутины через создание "глобального" объекта
        /// </summary>
        /// <param name="coroutine"></param>
        public static void RunCoroutine([CanBeNull] this IEnumerator coroutine)
        {
            InitGlobalObject();
            if (coroutine != null)
            {
                GlobalObject.I.StartCoroutine(coroutine);
            }
        }
    }
}
