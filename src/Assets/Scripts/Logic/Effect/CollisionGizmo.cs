/*
 * Draws a Collision's shape as a mesh on this object and prints the object's world position on
 * screen. Awake adds a renderer, a mesh filter and a dynamic mesh with a green-tinted material
 * from the Custom/EmitRange shader. SetCollision must run before the first Update, because Update
 * reads the collision's shape every frame and rebuilds the mesh from it. OnGUI draws the label
 * with the style that SetCollision creates, and OnDestroy frees the mesh and hides the renderer.
 */
using UnityEngine;
namespace ComponentEngine
{
	public class CollisionGizmo : MonoBehaviour
	{
		const int Default_Size = 30;
		Collision collision;
		Mesh gizmo_mesh;

		public void SetCollision(Collision collision)
		{
			this.collision = collision;
			// The style is static, so the first instance builds it and every later instance shares
			// it.
			if (text_style==null)
			{
				text_style = new GUIStyle();
				text_style.richText = true;
				text_style.fontSize = Default_Size;
				text_style.normal.textColor = Color.red;
			}
		}

		static GUIStyle text_style=null;

		void Awake()
		{
			this.gameObject.AddComponent<MeshRenderer>();
			var mf = this.gameObject.AddComponent<MeshFilter>();
			this.gizmo_mesh = mf.mesh = new Mesh();
			// Marks the mesh dynamic because Update replaces its vertices and indices every frame.
			this.gizmo_mesh.MarkDynamic();
			
			this.GetComponent<Renderer>().material = new Material(Shader.Find("Custom/EmitRange"));
			this.GetComponent<Renderer>().material.SetColor("_TintColor",Color.green);
		}

		void OnDestroy()
		{
			// The mesh was created in code in Awake rather than loaded, so it is destroyed here
			// explicitly.
			if (this.gizmo_mesh)
			{
				GameObject.DestroyImmediate(this.gizmo_mesh);
			}
			if (this.GetComponent<Renderer>())
			{
				this.GetComponent<Renderer>().enabled=false;
			}
		}

		void OnGUI()
		{
			if (!Camera.main)
			{
				return;
			}

			var pos = Camera.main.WorldToScreenPoint(this.transform.position);
			// Screen points count y from the bottom while GUI rects count from the top, hence
			// Screen.height minus y. The minus 200 centres the 400-wide rect on the point.
			GUI.Label(new Rect(pos.x - 200, Screen.height - (pos.y - 15), 400, Default_Size), this.transform.position.ToString(), text_style);
		}

		void Update()
		{
			// count is the number of steps around each circle, or across the fan.
			int count = 64;
			float angle_offset = 0;
			float angle_range = 360.0f;
			switch (collision.collide_shape)
			{
				case CollisionShape.Sphere:
				{
					// Dividing by count-1 puts vertex count-1 at 2π, on top of vertex 0, which
					// closes each circle. The modulo index then adds one zero-length segment back
					// to vertex 0; for example, with 64 steps vertex 63 sits at 2π.
					float per_angle = 2 * Mathf.PI / (count - 1);
					// Three circles of count vertices each, in the XY, XZ and YZ planes, are drawn
					// as line pairs. That needs two indices per vertex per circle, so count*2*3
					// indices.
					Vector3[] Vertices = new Vector3[count * 3];
					int[] Indices = new int[count * 2 * 3];
					int indices_index = 0;
					for (int i = 0; i < count; ++i)
					{
						Vertices[i] = new Vector3(Mathf.Sin(i * per_angle) * collision.radius,
													Mathf.Cos(i * per_angle) * collision.radius,
													0.0f);
						Indices[indices_index++] = i;
						Indices[indices_index++] = ((i + 1) % count);
					}

					int offset = count;
					for (int i = 0; i < count; ++i)
					{
						Vertices[i + offset] = new Vector3(Mathf.Sin(i * per_angle) * collision.radius,
													0.0f,
													Mathf.Cos(i * per_angle) * collision.radius);
						Indices[indices_index++] = (i + offset);
						Indices[indices_index++] = (offset + (i + 1) % count);

					}

					offset = count * 2;
					for (int i = 0; i < count; ++i)
					{
						Vertices[i + offset] = new Vector3(0.0f,
													Mathf.Sin(i * per_angle) * collision.radius,
													Mathf.Cos(i * per_angle) * collision.radius);
						Indices[indices_index++] = (i + offset);
						Indices[indices_index++] = (offset + (i + 1) % count);

					}
					this.gizmo_mesh.Clear();
					this.gizmo_mesh.vertices = Vertices;
					this.gizmo_mesh.uv = new Vector2[Vertices.Length];
					this.gizmo_mesh.SetIndices(Indices, MeshTopology.Lines, 0);
	
					break;
				}
				case CollisionShape.Square:
				{
					// A flat rectangle in the XZ plane centred on the origin, with width along X
					// and length along Z, built as two triangles that share the edge between
					// vertices 1 and 2.
					Vector3[] Vertices = new Vector3[4];
					Vector2[] UVs = new Vector2[4];
					int[] Indices = new int[3 * 2];

					Vertices[0] = new Vector3(-collision.width * 0.5f, 0.0f, -collision.length * 0.5f);
					Vertices[1] = new Vector3(-collision.width * 0.5f, 0.0f, collision.length * 0.5f);
					Vertices[2] = new Vector3(collision.width * 0.5f, 0.0f, -collision.length * 0.5f);
					Vertices[3] = new Vector3(collision.width * 0.5f, 0.0f, collision.length * 0.5f);

					UVs[0] = new Vector2(0.0f, 0.0f);
					UVs[1] = new Vector2(0.0f, 1.0f);
					UVs[2] = new Vector2(1.0f, 0.0f);
					UVs[3] = new Vector2(1.0f, 1.0f);

					Indices[0] = 0;
					Indices[1] = 1;
					Indices[2] = 2;
					Indices[3] = 2;
					Indices[4] = 1;
					Indices[5] = 3;

					this.gizmo_mesh.Clear();
					this.gizmo_mesh.vertices = Vertices;
					this.gizmo_mesh.uv = UVs;
					this.gizmo_mesh.SetIndices(Indices, MeshTopology.Triangles, 0);
	
					break;
				}
				case CollisionShape.Circular:
				case CollisionShape.Fan:
				{
					// A circle is a 360-degree sweep starting at 0. A fan spans fan_angle centred
					// on +Z; for example, fan_angle 90 gives an offset of -45 and sweeps from -45
					// to +45 degrees.
					if (collision.collide_shape == CollisionShape.Fan)
					{
						angle_range = collision.fan_angle;
						angle_offset = -collision.fan_angle * 0.5f;
					}
					float per_angle = angle_range * Mathf.Deg2Rad / count;
					float fangle_offset = angle_offset * Mathf.Deg2Rad;

					// A ring strip: for each of count+1 angles there is an inner vertex at
					// start_radius and an outer one at end_radius, interleaved so even vertex
					// indices are inner and odd ones are outer.
					Vector3[] Vertices = new Vector3[(count + 1) * 2];
					int[] Indices = new int[count * 2 * 3];
					Vector2[] UVs = new Vector2[(count + 1) * 2];
					int vertex_index = 0;
					int uv_index = 0;
					for (int i = 0; i < count + 1; ++i)
					{
						float x = Mathf.Sin(i * per_angle + fangle_offset);
						float z = Mathf.Cos(i * per_angle + fangle_offset);
						Vertices[vertex_index++] = new Vector3(x * collision.start_radius,0.0f,z * collision.start_radius);
						// Inner-edge u is i/count on even steps. Odd steps pull u back toward the
						// previous step by the factor 1 - start/end. For example, with count 64,
						// i=1, start 1 and end 2, u = 0 + (1/64)*0.5 = 1/128.
						if (i % 2 == 0)
						{
							UVs[uv_index++] = new Vector2((float)i / (float)count, 0.0f);
						}
						else
						{
							float left=((i - 1.0f) / count);
							float right=((float)i / (float)count);
							right = left + (right - left) * (1 - collision.start_radius / collision.end_radius);
							UVs[uv_index++] = new Vector2(right,0.0f);
						}
						Vertices[vertex_index++] = new Vector3(x * collision.end_radius, 0.0f, z * collision.end_radius);
						UVs[uv_index++] = new Vector2((float)i / (float)count, 1.0f);
					}

					vertex_index = 0;
					// Segment i joins inner i, outer i, inner i+1 and outer i+1 into two
					// triangles, which is why count+1 angle steps are generated.
					for (int i = 0; i < count; ++i)
					{
						Indices[vertex_index++] = i * 2;
						Indices[vertex_index++] = i * 2 + 1;
						Indices[vertex_index++] = i * 2 + 2;
						Indices[vertex_index++] = i * 2 + 2;
						Indices[vertex_index++] = i * 2 + 1;
						Indices[vertex_index++] = i * 2 + 3;
					}
					this.gizmo_mesh.Clear();
					this.gizmo_mesh.vertices = Vertices;
					this.gizmo_mesh.uv = UVs;
					this.gizmo_mesh.SetIndices(Indices, MeshTopology.Triangles, 0);
			
					break;
				}
				default:
				{
					break;
				}
			}
		}
	}
}
