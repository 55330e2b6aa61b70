/*
 * Declares an empty class whose only member is a parameterless constructor that does nothing.
 */
using UnityEngine;

namespace ComponentEngine
{
    public class Colobj
    {
        public Colobj()
        {
        }
    }
}
