/*
 * Same shape as MissileEmitter: a plain class with an empty constructor and empty methods.
 */
using UnityEngine;

namespace ComponentEngine
{
    public class MissileFactory
    {
        public MissileFactory()
        {
            
        }

        void Start()
        {

        }

        void Update()
        {

        }
    }
}
