/*
 * Serializable records that pair scene objects and their components with the names of the assets
 * they use. GameObjectAssetReference gathers one object's material, mesh, collider, skinned mesh
 * and audio records, together with its ground rectangle and a loaded flag. TerrainReference does
 * the same for a terrain's alpha map, splat layers and detail layers. Each component record's
 * Clear drops both the component's hold on the asset and the record's own cached reference. It
 * keeps asset_name, so the asset is still known by name afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AssetEngine
{
	// 场景物件与它所引用的资源, 由场景里的 SceneInfo 按区域加载和卸载
	[Serializable]
	public class GameObjectAssetReference
	{
		public GameObject gameObject;
		public Rect rect;							//物件在地面上所占的矩形(x,z)
		public bool is_static;
		public bool is_loaded;
		public List<MaterialReference> sharedMaterial_refs = new List<MaterialReference>();
		public List<MeshColliderReference> meshCollider_refs = new List<MeshColliderReference>();
		public MeshReference mesh_ref;
		public SkinnedMeshReference shinnedMesh_ref;
		public List<AudioReference> audio_refs = new List<AudioReference>();
	}

	[Serializable]
	public class MaterialReference
	{
		public string asset_name;
		public string shader;
		public Material material;
		/// <summary>
		/// textures_asset and textures_propertie are parallel lists: entry i of one pairs with
		/// entry i of the other, so both must grow and shrink together.
		/// </summary>
		public List<string> textures_asset = new List<string>();		//贴图资源名
		public List<string> textures_propertie = new List<string>();	//对应的材质属性名
	}

	[Serializable]
	public class MeshReference
	{
		public string asset_name;
		public MeshFilter filter;
		public Mesh mesh;

		public void Clear()
		{
			// With Unity's null check this is also skipped for a destroyed or unassigned filter;
			// the cached mesh is dropped either way.
			if (filter != null)
				filter.sharedMesh = null;
			mesh = null;
		}
	}

	[Serializable]
	public class MeshColliderReference
	{
		public string asset_name;
		public MeshCollider collider;
		public Mesh mesh;

		public void Clear()
		{
			if (collider != null)
				collider.sharedMesh = null;
			mesh = null;
		}
	}

	[Serializable]
	public class SkinnedMeshReference
	{
		public string asset_name;
		public SkinnedMeshRenderer renderer;
		public Mesh mesh;

		public void Clear()
		{
			if (renderer != null)
				renderer.sharedMesh = null;
			mesh = null;
		}
	}

	[Serializable]
	public class AudioReference
	{
		public string asset_name;
		public AudioSource source;
		public AudioClip clip;

		public void Clear()
		{
			if (source != null)
			{
				// Playback is stopped before the clip is detached, so the source is not left
				// playing it.
				source.Stop();
				source.clip = null;
			}
			clip = null;
		}
	}

	// 地形: 贴图层, 混合图, 细节(草)
	[Serializable]
	public class TerrainReference
	{
		public Terrain terrain;
		public Texture2D alpha_map;
		public List<TerrainSplat> textures = new List<TerrainSplat>();
		public List<TerrainDetails> details = new List<TerrainDetails>();
	}

	[Serializable]
	public class TerrainSplat
	{
		public string texture_asset;
		public string normalMap_asset;
		public Vector2 tileSize;
		public Vector2 tileOffset;
	}

	[Serializable]
	public class TerrainDetails
	{
		public string prototypeTexture_asset;

		// 贴图在资源加载完成后才填入
		public static DetailPrototype ToDetailPrototype(TerrainDetails details)
		{
			return new DetailPrototype();
		}
	}
}
