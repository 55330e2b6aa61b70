/*
 * Shows a game object through its own camera, drawn either into a screen rect or into a render
 * texture, and lets the player spin it by dragging the mouse. The constructor creates the camera,
 * moves the object to a spot 200 units along X per instance id, and puts the object and all its
 * children on the model UI layer, recording each old layer. While any view exists, the main camera
 * stops drawing that layer. Update must be called every frame for dragging to work. Free restores
 * the layers, position and rotation, destroys the camera, and turns the layer back on for the main
 * camera once the count of live views reaches zero.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// ViewPortMode draws straight into a screen rect; RenderBufferMode draws into RenderTarget for the
/// caller to display.
/// </summary>
public enum ViewMode
{
	ViewPortMode,
	RenderBufferMode,
}

public class ModelView
{
	/// <summary>
	/// A field initializer, so the camera object is created as soon as a ModelView is constructed.
	/// </summary>
	GameObject cameraObject = new GameObject("ModelViewCamera");
	int currInstaceID;
	ViewMode viewMode;
	RenderTexture renderTarget;
	
	Camera viewCamera;
	GameObject modelObject;
	List<GameObject> renderers;
	List<int> layers;
	
	Vector3 modelPosition = Vector3.zero;
	Quaternion modelRotation = Quaternion.identity;

	Rect viewRect;
	
	//拖动相关的变量
	bool bMouseDown;
	Vector3 lastMousePos = Vector3.zero;
	float fRotY;
	float fDefaultRotY;
	
	float modelDistance = 5.5f;
	float modelHeight = 0.5f;
	
	int rt_width = 512;
	int rt_height = 512;
	
	public RenderTexture RenderTarget
	{
		get { return renderTarget; }
	}
	/// <summary>
	/// InstanceCount counts live views so Free knows when to restore the main camera mask;
	/// NextInstanceID only grows, placing each view 200 units further along X.
	/// </summary>
	static int InstanceCount = 0;
	static int NextInstanceID = 0;
	
	public ModelView( 
		Rect screenRect, GameObject gameObject, 
		float model_y = 0.5f, float modelDistance = 5.5f, 
		ViewMode viewMode = ViewMode.ViewPortMode,
		float modelHeight = 0.7f,
		int rt_width = 512,
		int rt_height = 512, float rotY = 0)
	{
		currInstaceID = NextInstanceID++;
		InstanceCount++;
		this.viewMode = viewMode;
		// Falls back to viewport mode when the device cannot create default-format render
		// textures.
		if(this.viewMode == ViewMode.RenderBufferMode)
		{
			if (!SystemInfo.supportsRenderTextures || !SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Default))
			{
				this.viewMode = ViewMode.ViewPortMode;
			}
		}
		
		this.modelHeight = model_y;
		this.modelDistance = modelDistance;
		this.rt_width = rt_width;
		this.rt_height = rt_height;
		this.fDefaultRotY = rotY;
		
		SetScreenRect(screenRect);
		LoadBackGround();
		SetModel(gameObject, this.modelHeight, this.modelDistance);
		
		if(Control.mySceneManager.mainCamera != null)
		{
			// Removes the model layer from the main camera, so the moved model is not also drawn
			// by the scene camera.
			Control.mySceneManager.mainCamera.cullingMask &= ~(1 << ComponentEngine.Layers.LAYER_MODELUI);
		}
	}
	
	public void Update()
	{
		if(viewMode == ViewMode.RenderBufferMode && Control.mySceneManager.mainCamera && !Control.mySceneManager.mainCamera.enabled)
		{
			Control.mySceneManager.mainCamera.enabled = true;
		}
		
		if(modelObject == null) return;
		
		if(Input.GetMouseButtonDown(0))
		{
			// Converts the mouse position to a top-left origin to match viewRect; a drag starts
			// only inside the view.
			if(viewRect.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
			{			
				lastMousePos = Input.mousePosition;
				bMouseDown = true;
			}
		}
		if(Input.GetMouseButtonUp(0)) 
		{
			bMouseDown = false;
		}
		
		if(bMouseDown)
		{
			// Moving the mouse 10 pixels left adds 10 degrees of yaw. The rotation is set
			// absolutely from fRotY, which starts at 0.
			fRotY += (lastMousePos.x - Input.mousePosition.x);
			modelObject.transform.rotation = Quaternion.Euler(0, fRotY, 0);
			lastMousePos = Input.mousePosition;
		}
		
	}
	
	public void SetScreenRect(Rect screenRect)
	{
		if(viewCamera == null)
		{
			viewCamera = cameraObject.AddComponent<Camera>();
		}
		// The camera sits at X = id*200 and is turned 180 degrees, so it looks toward negative Z,
		// where SetModel places the model.
		cameraObject.transform.position = new Vector3(currInstaceID * 200, 2f, 2);
		cameraObject.transform.rotation = Quaternion.Euler(0, 180, 0);
		
		viewCamera.clearFlags = CameraClearFlags.Color;
		viewCamera.backgroundColor = Color.clear;
		viewCamera.renderingPath = RenderingPath.UsePlayerSettings;
		
		// The camera renders only the model layer, so only objects moved onto that layer show up.
		viewCamera.cullingMask = 1<<ComponentEngine.Layers.LAYER_MODELUI;
		
		if(viewMode == ViewMode.RenderBufferMode)
		{
			// 16-bit depth buffer; the aspect ratio is taken from the screen rect so the image is
			// not stretched when drawn there.
			renderTarget = new RenderTexture(rt_width, rt_height, 16, RenderTextureFormat.Default);
			renderTarget.Create();
			viewCamera.hdr = false;
			viewCamera.aspect = screenRect.width / screenRect.height;
			viewCamera.targetTexture = renderTarget;
		}
		else
		{
			// pixelRect uses a bottom-left origin: a rect at y 100 with height 200 on a 1080-high
			// screen becomes y = 1080-100-200 = 780.
			viewCamera.pixelRect = new Rect(screenRect.x, 
											Screen.height - screenRect.y - screenRect.height,
											screenRect.width, 
											screenRect.height);
		}
		
		viewRect = screenRect;
	}
	
	public void LoadBackGround()
	{
	}
	
	public void Show()
	{
		if(viewCamera)
		{
			viewCamera.enabled = true;
		}
	}
	
	public void Hide()
	{
		if(viewCamera)
		{
			viewCamera.enabled = false;
		}
	}
	
	public void SetModel(GameObject gameObject, float y = 0.5f, float z = 5.5f, float x = 0)
	{
		if(gameObject == null)
		{
			return;
		}
		
		// Restores the previous model's layers before the record lists are replaced.
		if(modelObject)
		{
			ResetGameObjectLayer();
		}
		
		renderers = new List<GameObject>();
		layers = new List<int>();
		
		modelHeight = y;
		modelDistance = z;
		modelPosition = gameObject.transform.position;
		modelRotation = gameObject.transform.rotation;
		modelObject = gameObject;
		// Removes any NavMeshAgent so it cannot control the object's position after the move.
		NavMeshAgent agent= modelObject.GetComponent<NavMeshAgent>();
		if(agent)
		{
			UnityEngine.Object.Destroy(agent);
		}
		// Instance 2 with x 0, height 0.5 and distance 5.5 places the model at (400, 0.5, -5.5),
		// in front of that view's camera at (400, 2, 2).
		modelObject.transform.position = new Vector3(x + currInstaceID * 200, modelHeight, -modelDistance);
		modelObject.transform.rotation = Quaternion.identity;
		SetGameObjectLayer(modelObject, ComponentEngine.Layers.LAYER_MODELUI);
		
	}
	
	/// <summary>
	/// Re-applies the layer to the current hierarchy, for example after children were added, first
	/// restoring and forgetting the old record.
	/// </summary>
	public void UpdateToView()
	{
		if(modelObject == null)
		{
			return;
		}
		
		ResetGameObjectLayer();
		renderers.Clear();
		layers.Clear();
		SetGameObjectLayer(modelObject, ComponentEngine.Layers.LAYER_MODELUI);
	}

	void SetGameObjectLayer(GameObject gameObject, int layer)
	{
		if(gameObject == null) return;
		// Object and old layer are appended in matching order, so ResetGameObjectLayer can restore
		// them by index.
		renderers.Add(gameObject);
		layers.Add(gameObject.layer);
		gameObject.layer = layer;
		for(int i = 0; i < gameObject.transform.childCount; i++)
		{
			SetGameObjectLayer(gameObject.transform.GetChild(i).gameObject, layer);
		}
	}
	void ResetGameObjectLayer()
	{
		if(renderers != null && renderers.Count > 0)
		{
			for(int i = 0; i < renderers.Count; i++)
			{
				// Objects destroyed in the meantime are skipped.
				if(renderers[i]) 
					renderers[i].layer = layers[i];
			}
		}
	}
	
	public void Free()
	{
		InstanceCount--;
		
		if(InstanceCount <= 0 && Control.mySceneManager.mainCamera != null)
		{
			Control.mySceneManager.mainCamera.cullingMask |= 1 << ComponentEngine.Layers.LAYER_MODELUI;
		}
		if(renderTarget)
		{
			renderTarget.DiscardContents();
			renderTarget.Release();
			renderTarget.Release();
		}
		
		UnityEngine.Object.DestroyImmediate(cameraObject);
		ResetGameObjectLayer();
		
		// Puts the model back where it stood, and turns it back the way it faced, before SetModel.
		if(modelObject == null) return;
		modelObject.transform.position = modelPosition;
		modelObject.transform.rotation = modelRotation;
		
	}
}
