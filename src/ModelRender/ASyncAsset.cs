/*
 * Defines the data used for asset loading. IAssetEvent is a load request that carries the asset
 * and bundle names and paths, and its subclasses handle the loaded AssetInfo in OnAssetLoad.
 * AssetInfo and AssetBundleInfo record a loaded asset and a loaded bundle with reference counters;
 * each bundle keeps its assets in assetPool and the bundles it depends on in a list. ElementAsset
 * clones a renderer prefab and applies a shared material by name. CharacterElement describes a
 * character part by category code, material and bundle, and decides from the category whether it
 * is a skin element.
 */
namespace AssetEngine
{
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public abstract class IAssetEvent
{
	private string assetName;
	private string assetBundleName;
	private string target_dir = null;
	private string full_path = null;

	public EAssetType file_type;
	public EAssetReleaseOpportunity file_level = EAssetReleaseOpportunity.EResetScene;
	public bool isCharacterElem = false;	//affect release

	public IAssetEvent(string file_name, string bundleName)
	{
		assetName = file_name;
		assetBundleName = bundleName;
	}

	public string AssetName
	{
		get
		{
			return assetName;
		}
	}

	public string AssetBundleName
	{
		get
		{
			return assetBundleName;
		}
	}

	public string FullPath
	{
		get {
			return full_path;
		}
		set {
			full_path = value;
		}
	}

	public string LoacationDir
	{
		get {
			return target_dir;
		}

		set {
			target_dir = value;
		}
	}

	/// <summary>
	/// Each request type implements this to receive the loaded asset record.
	/// </summary>
	public abstract bool OnAssetLoad(AssetInfo asset);
}

public class AssetInfo
{
	//file_dir + file_name = full_path_name
	public string assetName;

	public int refCounter = 0;					//the times of referring to this file

	public string location_dir = null;			//effect to unload
	public string full_path = null;				//effect to AssetBundle mode load items

	public AssetBundleInfo assetBundleInfo;		//only text and level asset has this value
	public UnityEngine.Object assetObject;		//unity resource(model,texture,audio clip, etc.)
	
	public bool is_reside = false;				//is a reside object

	public string error;

	public AssetInfo()
	{
	}

	/// <summary>
	/// Lets an AssetInfo reference be tested as a bool, true when non-null.
	/// </summary>
	public static implicit operator bool(AssetInfo value)
	{
		return (value == null)? false: true;
	}
}

public class AssetBundleInfo
{
	public string assetBundleName = string.Empty;

	public AssetBundle assetBundle;				//normal asset bundle(normal .assetBundle used in WWW)

	public string error;

	public int refCounter = 0;					//the times of referring to this file

	public Dictionary<string, AssetInfo> assetPool = new Dictionary<string, AssetInfo>();				//available resource in this file

	public List<AssetBundleInfo> dependencies = new List<AssetBundleInfo>();				//this file depend on

	public EAssetType file_type;

	public EAssetReleaseOpportunity file_level;

	public AssetBundleInfo()
	{
	}

	public static implicit operator bool(AssetBundleInfo value)
	{
		return (value == null)? false: true;
	}
}

public class ElementAsset
{
	public bool NotFountAsset = false;
	public string strBlindName;

	public bool isSkinElement = false;

	//clothes element
	public UnityEngine.Object rendererObject = null;

	//resize, transplant clothes element
	public string[] bonenames = null;

	//share meterial asset
	public Dictionary<string, Material> materials = null;

	public ElementAsset(bool skinElement = true)
	{
		isSkinElement = skinElement;
	}

	/// <summary>
	/// Each call creates a new instance of rendererObject.
	/// </summary>
	public GameObject GetElementModel()
	{
		return (GameObject)UnityEngine.Object.Instantiate(rendererObject);
	}

	/// <summary>
	/// Any exception, such as a material name missing from materials or a clone without a Renderer,
	/// is caught and logged with the material name, and null is returned.
	/// </summary>
	public SkinnedMeshRenderer GetSkinnedMeshRenderer(string material)
	{
		try
		{
			GameObject clone = (GameObject)UnityEngine.Object.Instantiate(rendererObject);
			
			clone.GetComponent<Renderer>().material = materials[material];
			
			// The cast succeeds only when the clone's Renderer is a SkinnedMeshRenderer; otherwise
			// the resulting InvalidCastException is caught below.
			return (SkinnedMeshRenderer)clone.GetComponent<Renderer>();

		}
		catch (Exception)
		{
			Debug.LogError("   material=  " + material);
		}

		return null;
	}

	public string[] GetBoneNames()
	{
		return bonenames;
	}	
}

public class CharacterElement
{
	public bool isSkinElement = false;
	public bool NotFoundAsset = false;
	public string strBlindName;
	public string strOldAsset;	//the asset this element replace

	public const string ELEMENT_TOUBU = "tb";
	public const string ELEMENT_YIFU = "yf";
	public const string ELEMENT_WUQI = "wq";
	public const string ELEMENT_CIBANG = "cb";
	public const string ELEMENT_XIANGYUN = "xy";

	public string strCategory;
	public string strMaterialName;				//meterial tex file name
	public string strAssetBundleName;			//assetbunlde file name
	
	public Color rimColor;

	/// <summary>
	/// Categories in this list make isSkinElement false in the constructor; every other category,
	/// including unknown codes, counts as a skin element.
	/// </summary>
	public static List<string> notSkinElement = new List<string>()
														{
															ELEMENT_CIBANG,
															ELEMENT_XIANGYUN
														};

	/// <summary>
	/// This order sets the 1-based positions that GetElementCategory maps.
	/// </summary>
	public static string[] AllSkinElement = { 	ELEMENT_TOUBU,//1
																ELEMENT_YIFU,//2
																ELEMENT_XIANGYUN,//3
																ELEMENT_WUQI,//4
																ELEMENT_CIBANG };//5

	public CharacterElement(string category, string material, string bundle)
	{
		isSkinElement = !notSkinElement.Contains(category);

		strCategory = category;
		strMaterialName = material;
		strAssetBundleName = bundle;
	}

	/// <summary>
	/// pos is 1-based: 1 gives ELEMENT_TOUBU, 3 becomes index 2 and gives ELEMENT_XIANGYUN, and 5
	/// gives ELEMENT_CIBANG; 0, negative numbers and anything above 5 give "all".
	/// </summary>
	public static string GetElementCategory(int pos)
	{
		pos--;

		if (pos < 0 || pos >= AllSkinElement.Length)
		{
			return "all";
		}

		return AllSkinElement[pos];
	}

	/// <summary>
	/// The copy goes through the constructor, so isSkinElement is worked out again from the
	/// category. NotFoundAsset, strBlindName and strOldAsset are copied afterwards, while rimColor
	/// keeps its default.
	/// </summary>
	public static CharacterElement Clone(CharacterElement element)
	{
		if (element == null)
		{
			return null;
		}
		
		return new CharacterElement(element.strCategory, element.strMaterialName, element.strAssetBundleName)
						{
							NotFoundAsset = element.NotFoundAsset,
							strBlindName = element.strBlindName,
							strOldAsset = element.strOldAsset
						};
	}
}
}
