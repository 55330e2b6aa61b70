/*
 * Streams a scene's objects, terrain layers and skybox in and out through AssetManager, keeping
 * object renderers hidden until their assets arrive. Awake hides renderers and measures the ground
 * bounds, Start loads layer-31 sky objects, skybox and terrain textures, and a SetScene call then
 * chooses a load mode and lets Update run. Once mode requests every non-sky object a single time,
 * nearest first; BaseArea mode cuts the bounds into square areas and loads the 3x3 block around
 * the viewer, unloading blocks left behind. Each asset name gets one request whose OnAssetLoad
 * fills the matching material, mesh, clip or terrain prototype.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using AssetEngine;

public class SceneInfo : MonoBehaviour {

	/// <summary>
	/// Skybox material reference; when set, Start requests its material and every texture it lists.
	/// </summary>
	public MaterialReference sky_box_data;
	public List<TerrainReference> terrain_ref_data;
	/// <summary>
	/// Every streamable object in the scene. Entries on layer 31 are treated as sky objects: they
	/// load in Start and are left out of the bounds and the progress count.
	/// </summary>
	public List<GameObjectAssetReference> original_scene_data;

	SceneLoadMode load_mode;
	/// <summary>
	/// Holds the union of the non-sky objects' ground rects (x/z as x/y) once CollectionSceneData
	/// has run; GetArea and SplitArea measure the grid from its xMin/yMin corner.
	/// </summary>
	Rect scene_rect_size = new Rect(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);

	/// <summary>
	/// One grid cell. counter is how many current 3x3 viewer blocks include this cell; its objects
	/// are released only when it drops to zero or below.
	/// </summary>
	private class SceneArea {
		public int counter = 0;
		public Rect rect;
		public List<GameObjectAssetReference> gameobject_list = new List<GameObjectAssetReference> ();
		/// <summary>
		/// Up to eight adjacent cells, filled by SplitArea; fewer on the grid border.
		/// </summary>
		public List<SceneArea> neighbors = new List<SceneArea> ();
	}

	/// <summary>
	/// Grid of cells indexed [row][col], rows along z and columns along x.
	/// </summary>
	List<List<SceneArea>> runtime_scene_area = new List<List<SceneArea>> ();
	List<GameObjectAssetReference> sky_gameobjects = new List<GameObjectAssetReference> ();
	/// <summary>
	/// A 2x2 placeholder given to every splat layer before the real terrain textures arrive.
	/// </summary>
	Texture2D splat_texture;

	int scene_area_col = 0;
	int scene_area_row = 0;
	float area_size = 150.0f;

	Transform viewer;
	Vector3 viewer_position;
	bool is_started = false;

	// 表示已经加载了基础场景
	bool is_load_all = false;
	/// <summary>
	/// Starts at -10 so that on the first BaseArea Update, Time.time minus it already exceeds the 5
	/// second wait and the area is computed at once.
	/// </summary>
	float time_to_cal = -10.0f;
	/// <summary>
	/// Number of objects requested in the latest batch; Progress divides loaded_count by it.
	/// </summary>
	int need_load_count = 0;
	int loaded_count = 0;
	bool is_done = false;
	bool is_first_batch = true;

	/// <summary>
	/// The cell the viewer was in at the last recompute; its block is the one whose counters are
	/// lowered when the viewer moves on.
	/// </summary>
	SceneArea left_area;

	/// <summary>
	/// Fraction of the latest batch whose final request has completed, e.g. 3 of 12 gives 0.25; 0
	/// when nothing was requested.
	/// </summary>
	public float Progress
	{
		get
		{
			return need_load_count > 0 ? ((float)loaded_count / (float)need_load_count) : 0.0f;
		}
	}

	public bool isDone
	{
		get
		{
			return is_done;
		}
	}

	public Transform Viewer
	{
		get
		{
			return viewer;
		}
	}

	/// <summary>
	/// Raised once, when the first batch's last-marked request completes.
	/// </summary>
	public static SceneLoadDoneCallFunc OnSceneLoadDone = null;

	/// <summary>
	/// Maps a world position to its cell by offsetting from the bounds' corner and dividing by
	/// area_size. Example: xMin -100, area_size 150, pos.x 260 gives 360/150 = 2.4, so column 2.
	/// Positions outside the bounds are clamped onto the border cells, so only an empty grid yields
	/// null.
	/// </summary>
	private SceneArea GetArea(Vector3 pos) {
		Vector2 pos_2d = new Vector2 (pos.x - scene_rect_size.xMin, pos.z - scene_rect_size.yMin);
		int col = Mathf.Clamp ((int)(pos_2d.x / area_size), 0, scene_area_col - 1);
		int row = Mathf.Clamp ((int)(pos_2d.y / area_size), 0, scene_area_row - 1);
		// With no columns or rows the clamp cannot produce a valid index, so this test returns
		// null instead of indexing an empty list.
		if (col < 0 || col >= scene_area_col || row < 0 || row >= scene_area_row) {
			return null;
		}
		return runtime_scene_area [row] [col];
	}

	/// <summary>
	/// Must run before SplitArea, which sizes the grid from the bounds gathered here.
	/// </summary>
	private void CollectionSceneData() {
		Vector3[] vectors = new Vector3[8];
		Vector3 all_min = Vector3.zero;
		for (int i = 0; i < original_scene_data.Count; i++) {
			// Sky objects are set aside for Start and do not widen the scene bounds.
			if (original_scene_data [i].gameObject.layer == 31) {
				sky_gameobjects.Add (original_scene_data [i]);
				continue;
			}
			Renderer[] renderers = original_scene_data [i].gameObject.GetComponents<Renderer> ();
			if (renderers.Length > 0) {
				for (int j = 0; j < renderers.Length; j++) {
					// Renderers stay off until SceneAssetRequest receives one of this object's
					// materials and turns them back on.
					renderers[j].enabled = false;
				}
			}
			
			// Grows the bounds to include this object's rect on each side.
			if (original_scene_data [i].rect.xMin < scene_rect_size.xMin) {
				scene_rect_size.xMin = original_scene_data [i].rect.xMin;
			}
			if (original_scene_data [i].rect.yMin < scene_rect_size.yMin) {
				scene_rect_size.yMin = original_scene_data [i].rect.yMin;
			}
			if (original_scene_data [i].rect.xMax > scene_rect_size.xMax) {
				scene_rect_size.xMax = original_scene_data [i].rect.xMax;
			}
			if (original_scene_data [i].rect.yMax > scene_rect_size.yMax) {
				scene_rect_size.yMax = original_scene_data [i].rect.yMax;
			}
		}
	}

	/// <summary>
	/// Builds a ceil(width/size) by ceil(height/size) grid; e.g. bounds 400 by 320 with size 150
	/// give 3 columns and 3 rows. The last row and column may reach past the bounds.
	/// </summary>
	private void SplitArea(float size) {
		// With no objects the bounds were never set, so no grid is built and GetArea keeps
		// returning null.
		if (original_scene_data.Count == 0) {
			return;
		}
		float t = Time.realtimeSinceStartup;
		scene_area_col = Mathf.CeilToInt (scene_rect_size.width / size);
		scene_area_row = Mathf.CeilToInt (scene_rect_size.height / size);
		for (int i = 0; i < scene_area_row; i++) {
			List<SceneArea> areas = new List<SceneArea> ();
			runtime_scene_area.Add (areas);
			for (int j = 0; j < scene_area_col; j++) {
				SceneArea sceneArea = new SceneArea ();
				sceneArea.rect = new Rect (scene_rect_size.xMin + j * size, scene_rect_size.yMin + i * size, size, size);
				areas.Add (sceneArea);
			}
		}
		for (int i = 0; i < scene_area_row; i++) {
			for (int j = 0; j < scene_area_col; j++) {
				SceneArea sc_area = runtime_scene_area [i] [j];
				for (int k = 0; k < original_scene_data.Count; k++) {
					// An object whose rect crosses cell edges is listed in every cell it overlaps;
					// Update removes the resulting duplicates when it gathers a block.
					if (sc_area.rect.Overlaps (original_scene_data [k].rect)) {
						sc_area.gameobject_list.Add (original_scene_data [k]);
					}
				}
				// Links the row below, the row above and the same row, each with its diagonal and
				// side cells when they exist, giving a corner cell 3 neighbors, an edge cell 5 and
				// an inner cell 8.
				if (i > 0) {
					sc_area.neighbors.Add (runtime_scene_area [i - 1] [j]);
					if (j > 0) {
						sc_area.neighbors.Add (runtime_scene_area [i - 1] [j - 1]);
					}
					if (j < scene_area_col - 1) {
						sc_area.neighbors.Add (runtime_scene_area [i - 1] [j + 1]);
					}
				}
				if (i < scene_area_row - 1) {
					sc_area.neighbors.Add (runtime_scene_area [i + 1] [j]);
					if (j > 0) {
						sc_area.neighbors.Add (runtime_scene_area [i + 1] [j - 1]);
					}
					if (j < scene_area_col - 1) {
						sc_area.neighbors.Add (runtime_scene_area [i + 1] [j + 1]);
					}
				}
				if (j > 0) {
					sc_area.neighbors.Add (runtime_scene_area [i] [j - 1]);
				}
				if (j < scene_area_col - 1) {
					sc_area.neighbors.Add (runtime_scene_area [i] [j + 1]);
				}
			}
		}
		
	}

	void Awake () {
		// Created here so the placeholder exists before Start calls LoadTerrainTexture.
		splat_texture = new Texture2D (2, 2, TextureFormat.ARGB32, false);
		CollectionSceneData ();
	}

	public void Start() {
		// Sky objects, skybox and terrain load regardless of where the viewer is, so they are
		// requested before SetScene selects a mode.
		for (int i = 0; i < sky_gameobjects.Count; i++) {
			LoadGameObject (sky_gameobjects [i]);
		}
		if (sky_box_data != null) {
			LoadSkybox (sky_box_data);
		}
		if (terrain_ref_data != null && terrain_ref_data.Count > 0) {
			for (int i = 0; i < terrain_ref_data.Count; i++) {
				// Splat layers and detail prototypes are requested separately for each terrain.
				LoadTerrainTexture (terrain_ref_data [i]);
				LoadTerrainDetail (terrain_ref_data [i]);
			}
		}
	}

	/// <summary>
	/// Fixes the viewer at a point instead of following a transform, so BaseArea mode stays on the
	/// cell containing born_pos.
	/// </summary>
	public void SetScene(Vector3 born_pos, SceneLoadMode loadMode = SceneLoadMode.BaseArea, float area_size = 150.0f) {
		viewer_position = born_pos;
		load_mode = loadMode;
		this.area_size = area_size;
		// Once mode sorts by distance so nearer objects are requested first; viewer_position must
		// already be set because Comparison reads it. Other modes build the grid instead.
		if (loadMode == SceneLoadMode.Once) {
			original_scene_data.Sort (Comparison);
		} else {
			SplitArea (area_size);
		}
		// Update does nothing until this is set.
		is_started = true;
	}

	/// <summary>
	/// Same as the Vector3 overload, but Update re-reads viewer.position so BaseArea mode tracks a
	/// moving viewer.
	/// </summary>
	public void SetScene(Transform viewer, SceneLoadMode loadMode = SceneLoadMode.BaseArea, float area_size = 150.0f) {
		this.viewer = viewer;
		viewer_position = viewer.position;
		load_mode = loadMode;
		this.area_size = area_size;
		if (loadMode == SceneLoadMode.Once) {
			original_scene_data.Sort (Comparison);
		} else {
			SplitArea (area_size);
		}
		is_started = true;
	}

	/// <summary>
	/// Orders two objects by squared distance to viewer_position; squared values keep the same
	/// order as real distances without a square root.
	/// </summary>
	public int Comparison(GameObjectAssetReference go1, GameObjectAssetReference go2) {
		Vector3 sub = go1.gameObject.transform.position - viewer_position;
		float sqr1 = sub.sqrMagnitude;
		float sqr2 = (go2.gameObject.transform.position - viewer_position).sqrMagnitude;
		return sqr1.CompareTo (sqr2);
	}

	public void Update() {
		if (!is_started) {
			return;
		}
		switch (load_mode) {
		case SceneLoadMode.Once:
			if (!is_load_all) {
				// Sky objects were already requested in Start, so they are excluded here and from
				// the progress count.
				List<GameObjectAssetReference> to_load = original_scene_data.FindAll (item => item.gameObject.layer != 31);
				for (int i = 0; i < to_load.Count; i++) {
					// Only the final object's last request is marked as ending the batch, which is
					// what sets is_done and triggers static batching.
					LoadGameObject (to_load [i], i == to_load.Count - 1);
				}
				loaded_count = 0;
				need_load_count = to_load.Count;
				// An empty list counts as already done, since no batch-end request would ever
				// report.
				is_done = need_load_count <= 0;
				// Prevents the whole scene from being requested again on later frames.
				is_load_all = true;
			}
			break;
		case SceneLoadMode.BaseArea:
			if (viewer) {
				viewer_position = viewer.position;
			}
			// Recomputes at most once every 5 seconds, while viewer_position is still refreshed
			// each frame.
			if (Time.time - time_to_cal <= 5.0f) {
				return;
			}
			SceneArea area_ary = GetArea (viewer_position);
			// Nothing changes while the viewer stays in the same cell.
			if (area_ary == null || area_ary == left_area) {
				return;
			}
			// Gathers the unique objects of the new cell and its neighbors and raises each of
			// those cells' counters.
			List<GameObjectAssetReference> total_to_load = new List<GameObjectAssetReference> ();
			for (int i = 0; i < area_ary.gameobject_list.Count; i++) {
				if (!total_to_load.Exists (item => item == area_ary.gameobject_list [i])) {
					total_to_load.Add (area_ary.gameobject_list [i]);
				}
			}
			area_ary.counter++;
			for (int i = 0; i < area_ary.neighbors.Count; i++) {
				SceneArea area = area_ary.neighbors [i];
				for (int j = 0; j < area.gameobject_list.Count; j++) {
					if (!total_to_load.Exists (item => item == area.gameobject_list [j])) {
						total_to_load.Add (area.gameobject_list [j]);
					}
				}
				area.counter++;
			}
			// Lowers the counters of the previous cell's block; a cell at zero or below releases
			// its objects unless the new block also needs them. Example: stepping one cell east,
			// the two shared columns go -1 then +1 and keep their objects, while the west column
			// drops to zero.
			List<GameObjectAssetReference> total_to_unload = new List<GameObjectAssetReference> ();
			if (left_area != null) {
				for (int i = 0; i < left_area.neighbors.Count; i++) {
					SceneArea area = left_area.neighbors [i];
					area.counter--;
					if (area.counter <= 0) {
						for (int j = 0; j < area.gameobject_list.Count; j++) {
							if (!total_to_load.Exists (item => item == area.gameobject_list [j])) {
								total_to_unload.Add (area.gameobject_list [j]);
							}
						}
					}
				}
				left_area.counter--;
				if (left_area.counter <= 0) {
					for (int i = 0; i < left_area.gameobject_list.Count; i++) {
						if (!total_to_load.Exists (item => item == left_area.gameobject_list [i])) {
							total_to_unload.Add (left_area.gameobject_list [i]);
						}
					}
				}
			}
			// Objects that are already loaded, including sky objects loaded in Start, are not
			// requested again.
			total_to_load.RemoveAll (item => item.is_loaded == true);
			need_load_count = total_to_load.Count;
			for (int i = 0; i < need_load_count; i++) {
				LoadGameObject (total_to_load [i], i == need_load_count - 1);
			}
			// The batch is done at once when everything in the new block was already loaded.
			is_done = need_load_count <= 0;
			for (int i = 0; i < total_to_unload.Count; i++) {
				// Skips objects that are not currently loaded so they are not released again.
				if (total_to_unload [i].is_loaded) {
					UnLoadGameObject (total_to_unload [i]);
				}
			}
			left_area = area_ary;
			time_to_cal = Time.time;
			break;
		}
	}

	/// <summary>
	/// One request per skybox asset name; the same handler serves both the material and each of its
	/// textures and works out which one arrived by comparing names.
	/// </summary>
	private class SkyboxRequest : AssetEngine.IAssetEvent{
		private MaterialReference skybox;
		public SkyboxRequest(MaterialReference skybox, string asset_name)
			:base(asset_name, asset_name){
			this.skybox = skybox;
		}
		public override bool OnAssetLoad (AssetEngine.AssetInfo asset)
		{
			if (skybox.asset_name == asset.assetName) {
				skybox.material = asset.assetObject as Material;
				// The shader is looked up by the name stored in the reference and assigned to the
				// loaded material.
				skybox.material.shader = Shader.Find (skybox.shader);
			}
			// textures_asset and textures_propertie are parallel lists: index i's texture goes
			// into the property named at index i, and only if the material has already arrived.
			for (int i = 0; i < skybox.textures_asset.Count; i++) {
				if (skybox.textures_asset [i] == asset.assetName) {
					Texture texture = asset.assetObject as Texture;
					if (skybox.material) {
						skybox.material.SetTexture (skybox.textures_propertie [i], texture);
					}
				}
			}
			if (skybox.material) {
				// Reassigned on every arrival once the material exists, so the render settings
				// pick up the material with whatever textures are set so far.
				RenderSettings.skybox = skybox.material;
			}
			return true;
		}
	}

	/// <summary>
	/// Fills one splat prototype from a loaded texture or normal map; the request built for the
	/// last layer's main texture also carries the whole array and swaps it onto the terrain when
	/// its asset arrives.
	/// </summary>
	private class TerrainSplatsRequest : AssetEngine.IAssetEvent{

		TerrainReference terrain_ref;
		SplatPrototype dest_splat;
		SplatPrototype[] dest_splats;
		public TerrainSplatsRequest(TerrainReference terrain_ref, string asset_name, SplatPrototype dest_splat, SplatPrototype[] dest_splats)
			:base(asset_name, asset_name){
			this.terrain_ref = terrain_ref;
			this.dest_splat = dest_splat;
			this.dest_splats = dest_splats;
		}

		public override bool OnAssetLoad (AssetEngine.AssetInfo asset)
		{
			bool ret = false;
			// Matches by name against any layer, not just this request's own, and writes into this
			// request's prototype.
			int index = terrain_ref.textures.FindIndex (item => item.normalMap_asset == asset.assetName);
			if (index > -1) {
				dest_splat.normalMap = asset.assetObject as Texture2D;
				ret = true;
			}
			index = terrain_ref.textures.FindIndex (item => item.texture_asset == asset.assetName);
			if (index > -1) {
				dest_splat.texture = asset.assetObject as Texture2D;
				ret = true;
			}
			// Only the last layer's main-texture request holds the array, so the swap and
			// alpha-map copy happen once per LoadTerrainTexture call.
			if (dest_splats != null) {
				SplatPrototype[] old = terrain_ref.terrain.terrainData.splatPrototypes;
				terrain_ref.terrain.terrainData.splatPrototypes = dest_splats;
				for (int i = 0; i < old.Length; i++) {
					// Destroys the textures held by the prototypes that were just replaced.
					DestroyImmediate (old[i].texture);
				}
				if (terrain_ref.alpha_map) {
					// One weight layer per texture, capped at four because only RGBA channels are
					// read. Example: three textures give length 3, so red, green and blue become
					// layers 0 to 2 and alpha is ignored.
					int length = Mathf.Min(terrain_ref.textures.Count, 4);
					float[,,] slot_map = new float[terrain_ref.alpha_map.width, terrain_ref.alpha_map.height, length];
					for (int i = 0; i < slot_map.GetLength(0); i++) {
						for (int j = 0; j < slot_map.GetLength(1); j++) {
							Color color = terrain_ref.alpha_map.GetPixel (i, j);
							if (length > 0) {
								slot_map [i, j, 0] = color.r;
							}
							if (length > 1) {
								slot_map [i, j, 1] = color.g;
							}
							if (length > 2) {
								slot_map [i, j, 2] = color.b;
							}
							if (length > 3) {
								slot_map [i, j, 3] = color.a;
							}
						}
					}
					terrain_ref.terrain.terrainData.SetAlphamaps (0, 0, slot_map);
				}
				ret = true;
			}
			// False when the asset matched no layer and this request does not carry the array.
			return ret;
		}

	}

	/// <summary>
	/// Fills one detail prototype's texture; the request for the last detail also carries the array
	/// and assigns it to the terrain when its asset arrives.
	/// </summary>
	private class TerrainDetailsRequest : AssetEngine.IAssetEvent{

		TerrainReference terrain_ref;
		DetailPrototype dest_detail;
		DetailPrototype[] dest_details;
		public TerrainDetailsRequest(TerrainReference terrain_ref, string asset_name, DetailPrototype dest_detail, DetailPrototype[] dest_details)
			:base(asset_name, asset_name){
			this.terrain_ref = terrain_ref;
			this.dest_detail = dest_detail;
			this.dest_details = dest_details;
		}

		public override bool OnAssetLoad (AssetEngine.AssetInfo asset)
		{
			if (dest_detail != null) {
				dest_detail.prototypeTexture = asset.assetObject as Texture2D;
			}
			if (dest_details != null) {
				terrain_ref.terrain.terrainData.detailPrototypes = dest_details;
			}
			return true;
		}

	}

	private void LoadSkybox(MaterialReference skybox) {
		SkyboxRequest asset_req = new SkyboxRequest (skybox, skybox.asset_name);
		// Material and each texture are separate requests, all from the sc folder under
		// Resource.S_DIR.
		AssetManager.Instance.LoadAsset (asset_req, Resource.S_DIR + "sc/");
		for (int i = 0; i < skybox.textures_asset.Count; i++) {
			SkyboxRequest asset_tex_req = new SkyboxRequest (skybox, skybox.textures_asset [i]);
			AssetManager.Instance.LoadAsset (asset_tex_req, Resource.S_DIR + "sc/");
		}
	}

	/// <summary>
	/// Releases textures first, then the material by name.
	/// </summary>
	private void UnLoadSkybox(MaterialReference skybox) {
		for (int i = 0; i < skybox.textures_asset.Count; i++) {
			AssetManager.Instance.UnLoadAsset (skybox.textures_asset [i]);
		}
		AssetManager.Instance.UnLoadAsset (skybox.asset_name, true);
	}

	private void LoadTerrainTexture(TerrainReference terrain_ref) {
		if (terrain_ref.textures.Count > 0) {
			// Gives the terrain the right number of layers straight away, each showing the
			// placeholder, until the real prototypes are swapped in.
			SplatPrototype[] sss = new SplatPrototype[terrain_ref.textures.Count];
			for (int i = 0; i < sss.Length; i++) {
				sss [i] = new SplatPrototype ();
				sss [i].texture = splat_texture;
			}
			terrain_ref.terrain.terrainData.splatPrototypes = sss;
			SplatPrototype[] splats = new SplatPrototype[terrain_ref.textures.Count];
			for (int i = 0; i < splats.Length; i++) {
				splats [i] = new SplatPrototype ();
				splats [i].tileOffset = terrain_ref.textures [i].tileOffset;
				splats [i].tileSize = terrain_ref.textures [i].tileSize;
				// Left empty for the matching requests to fill as their assets arrive.
				splats[i].texture = null;
				splats [i].normalMap = null;
				// Empty or null asset names are skipped, so a layer may get only a texture, only a
				// normal map or neither.
				if (terrain_ref.textures [i].normalMap_asset != null && terrain_ref.textures [i].normalMap_asset.Length > 0) {
					TerrainSplatsRequest asset_splat1 = new TerrainSplatsRequest (terrain_ref, terrain_ref.textures [i].normalMap_asset, splats [i], null);
					AssetManager.Instance.LoadAsset (asset_splat1, Resource.S_DIR + "sc/");
				}
				if (terrain_ref.textures [i].texture_asset != null && terrain_ref.textures [i].texture_asset.Length > 0) {
					// Only the last layer's main-texture request gets the array; if that layer has
					// no texture name the array is never assigned.
					TerrainSplatsRequest asset_splat2 = new TerrainSplatsRequest (terrain_ref, terrain_ref.textures [i].texture_asset,splats [i], (i == terrain_ref.textures.Count - 1) ? splats : null);
					AssetManager.Instance.LoadAsset (asset_splat2, Resource.S_DIR + "sc/");
				}
			}
		}
	}

	private void LoadTerrainDetail(TerrainReference terrain_ref) {
		if (terrain_ref.details.Count > 0) {
			DetailPrototype[] details = new DetailPrototype[terrain_ref.details.Count];
			for (int i = 0; i < terrain_ref.details.Count; i++) {
				details [i] = TerrainDetails.ToDetailPrototype (terrain_ref.details [i]);
				// The last detail's request carries the array so the terrain receives all
				// prototypes together.
				TerrainDetailsRequest asset_req = new TerrainDetailsRequest (terrain_ref, terrain_ref.details [i].prototypeTexture_asset, details [i], (i == terrain_ref.details.Count - 1) ? details : null);
				AssetManager.Instance.LoadAsset (asset_req, Resource.S_DIR + "sc/");
			}
		}
	}

	private void UnLoadTerrainTexture(TerrainReference terrain_ref) {
		if (terrain_ref.textures.Count > 0) {
			for (int i = 0; i < terrain_ref.textures.Count; i++) {
				// Releases by name both assets of every layer, including names that were empty and
				// never requested.
				AssetManager.Instance.UnLoadAsset (terrain_ref.textures [i].texture_asset);
				AssetManager.Instance.UnLoadAsset (terrain_ref.textures [i].normalMap_asset);
			}
		}
	}

	private void UnLoadTerrainDetail(TerrainReference terrain_ref) {
		if (terrain_ref.details.Count > 0) {
			for (int i = 0; i < terrain_ref.details.Count; i++) {
				AssetManager.Instance.UnLoadAsset (terrain_ref.details [i].prototypeTexture_asset);
			}
		}
	}

	/// <summary>
	/// One request per asset a scene object needs. On arrival it writes the asset into whichever
	/// material, collider, mesh, skinned mesh or audio reference has that name; only the object's
	/// last-issued request holds the callback and the last-of-object and last-of-batch flags.
	/// </summary>
	public class SceneAssetRequest : AssetEngine.IAssetEvent{

		GameObjectAssetReference gameobject_ref;
		OnLoadLastDelegate on_load_last_callback;
		public bool is_last_in_gameobject = false;
		public bool is_last_in_batch = false;

		public SceneAssetRequest(GameObjectAssetReference gameobject_ref, string asset_name)
			:base(asset_name, asset_name){
			this.gameobject_ref = gameobject_ref;
		}

		public GameObjectAssetReference GameobjectRef
		{
			get{ 
				return gameobject_ref;
			}
		}

		public void SetLoadCallBack(OnLoadLastDelegate on_load_last_callback) {
			this.on_load_last_callback = on_load_last_callback;
		}

		public void MarkLastInGameObject() {
			is_last_in_gameobject = true;
		}

		public void MarkLastInBatch() {
			is_last_in_batch = true;
		}

		/// <summary>
		/// Several references may share an asset name, so every list is scanned and each match is
		/// filled.
		/// </summary>
		public override bool OnAssetLoad (AssetEngine.AssetInfo asset)
		{
			Renderer renderer = gameobject_ref.gameObject.GetComponent<Renderer> ();
			Material prefab_sharedMaterial = null;
			for (int i = 0; i < gameobject_ref.sharedMaterial_refs.Count; i++) {
				if (gameobject_ref.sharedMaterial_refs [i].asset_name == asset.assetName) {
					prefab_sharedMaterial = gameobject_ref.sharedMaterial_refs [i].material = asset.assetObject as Material;
					// The shader is found by the name stored in the reference and set on the
					// freshly loaded material.
					prefab_sharedMaterial.shader = Shader.Find (gameobject_ref.sharedMaterial_refs [i].shader);
				}
				for (int j = 0; j < gameobject_ref.sharedMaterial_refs [i].textures_asset.Count; j++) {
					// A texture is set only if its material has already arrived; otherwise it is
					// skipped.
					if (gameobject_ref.sharedMaterial_refs [i].textures_asset [j] == asset.assetName) {
						Texture texture = asset.assetObject as Texture;
						if (gameobject_ref.sharedMaterial_refs [i].material) {
							gameobject_ref.sharedMaterial_refs [i].material.SetTexture (gameobject_ref.sharedMaterial_refs [i].textures_propertie [j], texture);
						}
					}
				}
			}
			if (prefab_sharedMaterial) {
				int all_loaded = 0;
				for (int i = 0; i < gameobject_ref.sharedMaterial_refs.Count; i++) {
					if (gameobject_ref.sharedMaterial_refs [i].material) {
						all_loaded++;
					}
				}
				// The renderer's material array is replaced only once every material slot is
				// filled, so it never gets a partial set.
				if (all_loaded == gameobject_ref.sharedMaterial_refs.Count) {
					Material[] mats = new Material[gameobject_ref.sharedMaterial_refs.Count];
					for (int i = 0; i < gameobject_ref.sharedMaterial_refs.Count; i++) {
						mats [i] = gameobject_ref.sharedMaterial_refs [i].material;
					}
					renderer.sharedMaterials = mats;
					renderer.sharedMaterial = mats [0];
				}
				if (renderer) {
					// The renderer is turned back on as soon as any material arrives, even if
					// others are still pending.
					renderer.enabled = true;
				}
			}

			for (int i = 0; i < gameobject_ref.meshCollider_refs.Count; i++) {
				if (gameobject_ref.meshCollider_refs [i].asset_name == asset.assetName) {
					MeshColliderReference ref_item = gameobject_ref.meshCollider_refs [i];
					Mesh mesh = asset.assetObject as Mesh;
					gameobject_ref.meshCollider_refs [i].collider.sharedMesh = mesh;
					ref_item.mesh = mesh;
				}
			}
			if (gameobject_ref.mesh_ref != null && gameobject_ref.mesh_ref.asset_name == asset.assetName) {
				MeshReference ref_item = gameobject_ref.mesh_ref;
				Mesh mesh = asset.assetObject as Mesh;
				gameobject_ref.mesh_ref.filter.sharedMesh = mesh;
				ref_item.mesh = mesh;
			}
			if (gameobject_ref.shinnedMesh_ref != null && gameobject_ref.shinnedMesh_ref.asset_name == asset.assetName) {
				SkinnedMeshReference ref_item = gameobject_ref.shinnedMesh_ref;
				Mesh mesh = asset.assetObject as Mesh;
				gameobject_ref.shinnedMesh_ref.renderer.sharedMesh = mesh;
				ref_item.mesh = mesh;
			}
			for (int i = 0; i < gameobject_ref.audio_refs.Count; i++) {
				if (gameobject_ref.audio_refs [i].asset_name == asset.assetName) {
					AudioReference audio_ref = gameobject_ref.audio_refs [i];
					AudioClip audioClip = asset.assetObject as AudioClip;
					gameobject_ref.audio_refs [i].source.clip = audioClip;
					audio_ref.clip = audioClip;
					// Plays at the audio manager's sound volume once the game has begun, and
					// silently before that.
					gameobject_ref.audio_refs [i].source.volume = Control.isHadBeginGame ? Control.audioManager.soundVolume : 0f;
					gameobject_ref.audio_refs [i].source.Play ();
				}
			}
			// Only the request given a callback by LoadGameObject reports back, which happens when
			// that request's own asset arrives.
			if (on_load_last_callback != null) {
				on_load_last_callback (this);
			}
			return true;
		}
	}

	public delegate void OnLoadLastDelegate(SceneAssetRequest asset_req);
	static Predicate<GameObjectAssetReference> fn;

	/// <summary>
	/// Issues one request per material, per material texture, per collider mesh, for the mesh, the
	/// skinned mesh and each audio clip, in that order. The last request issued is the one flagged
	/// and given the callback.
	/// </summary>
	private void LoadGameObject(GameObjectAssetReference gameobject_ref, bool is_current_batch_last = false) {
		SceneAssetRequest current_req = null;
		for (int i = 0; i < gameobject_ref.sharedMaterial_refs.Count; i++) {
			current_req = new SceneAssetRequest (gameobject_ref, gameobject_ref.sharedMaterial_refs [i].asset_name);
			AssetManager.Instance.LoadAsset (current_req, Resource.S_DIR + "sc/");
			for (int j = 0; j < gameobject_ref.sharedMaterial_refs [i].textures_asset.Count; j++) {
				current_req = new SceneAssetRequest (gameobject_ref, gameobject_ref.sharedMaterial_refs [i].textures_asset [j]);
				AssetManager.Instance.LoadAsset (current_req, Resource.S_DIR + "sc/");
			}
		}
		for (int i = 0; i < gameobject_ref.meshCollider_refs.Count; i++) {
			current_req = new SceneAssetRequest (gameobject_ref, gameobject_ref.meshCollider_refs [i].asset_name);
			AssetManager.Instance.LoadAsset (current_req, Resource.S_DIR + "sc/");
		}
		if (gameobject_ref.mesh_ref != null && gameobject_ref.mesh_ref.filter != null) {
			current_req = new SceneAssetRequest (gameobject_ref, gameobject_ref.mesh_ref.asset_name);
			AssetManager.Instance.LoadAsset (current_req, Resource.S_DIR + "sc/");
		}
		if (gameobject_ref.shinnedMesh_ref != null && gameobject_ref.shinnedMesh_ref.renderer != null) {
			current_req = new SceneAssetRequest (gameobject_ref, gameobject_ref.shinnedMesh_ref.asset_name);
			AssetManager.Instance.LoadAsset (current_req, Resource.S_DIR + "sc/");
		}
		for (int i = 0; i < gameobject_ref.audio_refs.Count; i++) {
			current_req = new SceneAssetRequest (gameobject_ref, gameobject_ref.audio_refs [i].asset_name);
			AssetManager.Instance.LoadAsset (current_req, Resource.S_DIR + "sc/");
		}
		current_req.MarkLastInGameObject ();
		if (is_current_batch_last) {
			current_req.MarkLastInBatch ();
		}
		current_req.SetLoadCallBack (OnGameObjectRefAssetLoaded);
		// Marked as loaded as soon as requests are issued, so Update will not request it again
		// while it is still arriving.
		gameobject_ref.is_loaded = true;
	}

	/// <summary>
	/// Releases assets in roughly the reverse order of loading and hides the renderer, so the
	/// object is invisible until reloaded; is_loaded goes back to false so a later block can
	/// request it again.
	/// </summary>
	private void UnLoadGameObject(GameObjectAssetReference gameobject_ref) {
		for (int i = 0; i < gameobject_ref.audio_refs.Count; i++) {
			gameobject_ref.audio_refs [i].Clear ();
			AssetManager.Instance.UnLoadAsset (gameobject_ref.audio_refs [i].asset_name);
		}
		if (gameobject_ref.gameObject) {
			Renderer renderer = gameobject_ref.gameObject.GetComponent<Renderer> ();
			if (renderer) {
				renderer.enabled = false;
			}
		}
		if (gameobject_ref.shinnedMesh_ref != null && gameobject_ref.shinnedMesh_ref.renderer != null) {
			gameobject_ref.shinnedMesh_ref.Clear ();
			AssetManager.Instance.UnLoadAsset (gameobject_ref.shinnedMesh_ref.asset_name);
		}
		if (gameobject_ref.mesh_ref != null && gameobject_ref.mesh_ref.filter != null) {
			gameobject_ref.mesh_ref.Clear ();
			AssetManager.Instance.UnLoadAsset (gameobject_ref.mesh_ref.asset_name);
		}
		for (int i = 0; i < gameobject_ref.meshCollider_refs.Count; i++) {
			gameobject_ref.meshCollider_refs [i].Clear ();
			AssetManager.Instance.UnLoadAsset (gameobject_ref.meshCollider_refs [i].asset_name);
		}
		for (int i = 0; i < gameobject_ref.sharedMaterial_refs.Count; i++) {
			for (int j = 0; j < gameobject_ref.sharedMaterial_refs [i].textures_asset.Count; j++) {
				AssetManager.Instance.UnLoadAsset (gameobject_ref.sharedMaterial_refs [i].textures_asset [j]);
			}
			AssetManager.Instance.UnLoadAsset (gameobject_ref.sharedMaterial_refs [i].asset_name);
		}
		gameobject_ref.is_loaded = false;
	}

	/// <summary>
	/// Releases every scene object, whether or not it is currently loaded, then terrain and skybox
	/// assets.
	/// </summary>
	void OnDestroy() {
		for (int i = 0; i < original_scene_data.Count; i++) {
			UnLoadGameObject (original_scene_data [i]);
		}
		if (terrain_ref_data != null && terrain_ref_data.Count > 0) {
			for (int i = 0; i < terrain_ref_data.Count; i++) {
				UnLoadTerrainDetail (terrain_ref_data [i]);
				UnLoadTerrainTexture (terrain_ref_data [i]);
			}
		}
		if (sky_box_data != null) {
			UnLoadSkybox (sky_box_data);
		}
	}

	/// <summary>
	/// Runs when an object's last-issued request completes. It gives cutout and leaf-style
	/// renderers a box collider on layer 1, finishes the batch if flagged, and counts the object
	/// toward progress.
	/// </summary>
	private void OnGameObjectRefAssetLoaded(SceneAssetRequest asset_req) {
		Renderer transparent_renderer = null;
		Renderer[] renderers = asset_req.GameobjectRef.gameObject.GetComponents<Renderer> ();
		if (renderers.Length > 0) {
			for (int i = 0; i < renderers.Length; i++) {
				if (renderers [i].sharedMaterials == null)
					continue;
				for (int j = 0; j < renderers[i].sharedMaterials.Length; j++) {
					// A shader whose name contains any of these three words marks the renderer;
					// only the inner loop breaks, so when several renderers match the last one is
					// used.
					if (renderers [i].sharedMaterials [j].shader.name.Contains ("Leaf") ||
					    renderers [i].sharedMaterials [j].shader.name.Contains ("Cutoff") ||
					    renderers [i].sharedMaterials [j].shader.name.Contains ("TransparentSoftEdge")) {
						transparent_renderer = renderers [i];
						break;
					}
				}
			}
		}

		if (transparent_renderer) {

			if (!transparent_renderer.GetComponent<BoxCollider> ()) {
				MeshFilter mf = transparent_renderer.GetComponent<MeshFilter> ();
				if (mf) {
					BoxCollider boxCollider = transparent_renderer.gameObject.AddComponent<BoxCollider> ();
					boxCollider.center = mf.mesh.bounds.center;
					// The collider is 90% of the mesh bounds and centred on them; an existing
					// BoxCollider is left untouched.
					boxCollider.size = mf.mesh.bounds.size * 0.9f;
				}
			}
			transparent_renderer.gameObject.layer = 1;
		}
		if (asset_req.is_last_in_batch) {
			List<GameObject> batch_objects = new List<GameObject> ();
			// Applies each object's is_static flag to its GameObject and combines all static ones,
			// then frees unused assets and runs a garbage collection.
			for (int i = 0; i < original_scene_data.Count; i++) {
				GameObjectAssetReference ref_item = original_scene_data [i];
				if (ref_item.is_static) {
					batch_objects.Add (ref_item.gameObject);
				}
				ref_item.gameObject.isStatic = ref_item.is_static;
			}
			if (batch_objects.Count > 0) {
				StaticBatchingUtility.Combine (batch_objects.ToArray(), null);
				batch_objects.Clear ();
				batch_objects = null;
				Resources.UnloadUnusedAssets ();
				System.GC.Collect ();
			}
			is_done = true;
			// Later batches in BaseArea mode still set is_done but do not raise OnSceneLoadDone
			// again.
			if (is_first_batch) {
				is_first_batch = false;
				if (OnSceneLoadDone != null) {
					OnSceneLoadDone ();
				}
			}
		}
		if (asset_req.is_last_in_gameobject) {
			// 天空盒的GameObject不在进度条统计内
			if (asset_req.GameobjectRef.gameObject.layer != 31) {
				loaded_count++;
			}
		}
	}

}
