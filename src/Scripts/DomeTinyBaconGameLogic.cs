using UnityEngine;
using Corndog;
using ExtendEngine;
using IceCream;
using Debugger;

namespace ComponentEngine
{
    public class DomeTinyBacon
    {
    }
}
