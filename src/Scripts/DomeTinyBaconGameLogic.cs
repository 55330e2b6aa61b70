/*
 * Declares an empty class with no fields, constructor or methods.
 */
using UnityEngine;

namespace ComponentEngine
{
    public class DomeTinyBacon
    {
    }
}
