/*
 * Describes one character waiting to be spawned. A subclass implements OnCharacterLoad to receive
 * the finished GameObject. The other fields carry model, animation, part, position, direction and
 * skin data for the loader.
 */
using System.Collections.Generic;
using UnityEngine;
using ComponentEngine;

namespace AssetEngine
{
	// 一个待生成角色的请求: AssetManager 按队列用 CharacterDownloader 加载模型与部件, 完成后调用 OnCharacterLoad
	public abstract class BornSync
	{
		public int iRealId;
		public string strName;
		public ComponentEngine.EUnitType bigType;
		public int smallType;
		public string strModelName;
		public string strAnimations;
		public Dictionary<string, CharacterElement> elements;
		public Vector3 bornPos;
		public Vector3 bornDir;
		/// <summary>
		/// Defaults to white when a request sets no tint.
		/// </summary>
		public Color skinColor = Color.white;
		public string strSkinTex;
		public bool isload = false;				//已开始加载
		public bool isPreLoadAsset = false;		//只预加载资源, 不生成角色

		public abstract void OnCharacterLoad(GameObject character);
	}
}
