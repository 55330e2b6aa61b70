/*
 * Declares a class whose Start and Update methods have empty bodies.
 */
using UnityEngine;
using AssetEngine;
namespace ComponentEngine
{
	public class EffectFactory
	{
		void Start()
		{
		}

		void Update()
		{
		}
   }
}
