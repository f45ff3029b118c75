/*
 * Builds a procedural lightning-bolt ribbon mesh from this transform to targetPos and draws it
 * every frame. Generate runs the nested generator, which splits the segment recursively at
 * randomly displaced midpoints and sometimes forks dimmer branches. The new mesh then replaces the
 * previous one. Update draws whatever mesh exists, using a property block that carries the bolt
 * color. Generate needs viewPoint and targetPos assigned.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class LightningBoltFX : MonoBehaviour {

	/// <summary>
	/// Each centerline point is a vertex pair at indices 2i and 2i+1, one per ribbon edge; indices
	/// passed to Subdivide and GenerateStrip are pair indices.
	/// </summary>
	class BoltGenerator {
		LightningBoltFX fx;
		List<Vector3> vertices;
		List<Vector2> uv;
		List<Color> colors;
		List<int> triangles;
		Vector3 normal;
		
		public BoltGenerator(LightningBoltFX fx) {
			this.fx = fx;
			Vector3 v0 = fx.transform.position, v1 = fx.targetPos.position;
			Vector3 avg = (v0 + v1) * 0.5f;
			// The ribbon is widened perpendicular to both the bolt direction and the direction to
			// viewPoint, so it faces the viewer.
			normal = (fx.viewPoint.position - avg).normalized;
			Vector3 disp = Displacement(v0, v1, fx.boltWidth * 0.5f);
			// Pair 0 is the start, spread to boltWidth and fully transparent; pair 1 is the tip,
			// where both vertices coincide at targetPos and are opaque white.
			vertices = new List<Vector3>() { v0 - disp, v0 + disp, v1, v1 };
			uv = new List<Vector2>() { Vector2.zero, new Vector2(0f, 1f), Vector2.zero, Vector2.zero };
			colors = new List<Color>() { new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 0f), Color.white, Color.white };
			triangles = new List<int>();
			
			Subdivide(0, 1, fx.generations, fx.maxOffset, fx.branchProbability);
		}
		
		Vector3 Displacement(Vector3 v0, Vector3 v1, float amount) {
			Vector3 tangent = (v1 - v0).normalized;
			return Vector3.Cross(normal, tangent) * amount;
		}
		
		void Subdivide(int i0, int i1, int generations, float offset, float branchProbability) {
			// Both midpoint vertices get the same random sideways shift of up to plus or minus
			// offset, so the width interpolates linearly; the midpoint copies the color of the i1
			// end.
			Vector3 v0 = vertices[i0 * 2], v1 = vertices[i1 * 2];
			Vector3 disp = Displacement(v0, v1, Random.Range(-offset, offset));
			int start = vertices.Count / 2;
			vertices.Add((v0 + v1) * 0.5f + disp);
			vertices.Add((vertices[i0 * 2 + 1] + vertices[i1 * 2 + 1])  * 0.5f + disp);
			uv.Add(Vector2.zero);
			uv.Add(Vector2.zero);
			Color c = colors[i1 * 2];
			colors.Add(c);
			colors.Add(c);
			
			if (generations > 0) {
				// Each level halves the offset and scales branch chance by 0.8; for example, 0.5
				// becomes 0.4 one level down and 0.32 two levels down.
				Subdivide(i0, start, generations - 1, offset * 0.5f, branchProbability * 0.8f);
				Subdivide(start, i1, generations - 1, offset * 0.5f, branchProbability * 0.8f);
				// A branch copies the midpoint as a transparent root and ends in a single point
				// beyond v1, pushed by twice the midpoint shift, with alpha scaled by
				// branchDimmming.
				if (Random.Range(0f, 1f) < branchProbability) {
					int start2 = vertices.Count / 2;
					vertices.Add(vertices[start * 2]);
					vertices.Add(vertices[start * 2 + 1]);
					uv.Add(uv[start * 2]);
					uv.Add(uv[start * 2 + 1]);
					colors.Add(new Color(1f, 1f, 1f, 0f));
					colors.Add(new Color(1f, 1f, 1f, 0f));
					vertices.Add(v1 + disp * 2f);
					vertices.Add(v1 + disp * 2f);
					uv.Add(Vector2.zero);
					uv.Add(Vector2.zero);
					c.a *= fx.branchDimmming;
					colors.Add(c);
					colors.Add(c);
					Subdivide(start2, start2 + 1, generations - 1, offset * 0.5f, branchProbability * 0.8f);
				}
			}
			else {
				// Only leaf segments emit triangles; deeper levels just add vertices.
				GenerateStrip(i0, start);
				GenerateStrip(start, i1);
			}
		}
		
		void GenerateStrip(int i0, int i1) {
			// U accumulates world distance along the path, so the texture stretches with real
			// length; this relies on the left end's U being set already, which the left-first
			// recursion ensures.
			float xCoord = uv[i0 * 2].x + Vector3.Distance(vertices[i0 * 2], vertices[i1 * 2]);
			uv[i1 * 2] = new Vector2(xCoord, 0f);
			uv[i1 * 2 + 1] = new Vector2(xCoord, 1f);
			// A normal segment becomes a quad of two triangles; a tip whose pair has collapsed to
			// one point goes through the other branch.
			if (vertices[i1 * 2] != vertices[i1 * 2 + 1]) {
				triangles.Add(i0 * 2);
				triangles.Add(i0 * 2 + 1);
				triangles.Add(i1 * 2 + 1);
				triangles.Add(i0 * 2);
				triangles.Add(i1 * 2 + 1);
				triangles.Add(i1 * 2);
			}
			else {
				//this is to make up for a unity shader bug where the last vertex is mistakenly removed
				int last = vertices.Count;
				// A center vertex at the segment start becomes a shared corner, and a padding
				// vertex at the origin keeps the vertex count even so that later pair indices stay
				// aligned.
				vertices.Add((vertices[i0 * 2] + vertices[i0 * 2 + 1]) * 0.5f);
				colors.Add(colors[i0 * 2]);
				uv.Add((uv[i0 * 2] + uv[i0 * 2 + 1]) * 0.5f);
				vertices.Add(Vector3.zero);
				colors.Add(Color.white);
				uv.Add(Vector2.zero);
				triangles.Add(i0 * 2);
				triangles.Add(last);
				triangles.Add(i1 * 2);
				triangles.Add(last);
				triangles.Add(i0 * 2 + 1);
				triangles.Add(i1 * 2 + 1);
			}
		}
		
		/// <summary>
		/// Returns a new Mesh on every call; the caller owns it and must destroy it.
		/// </summary>
		public Mesh GetMesh() {
			return new Mesh() {
				vertices = vertices.ToArray(),
				uv = uv.ToArray(),
				colors = colors.ToArray(),
				triangles = triangles.ToArray()
			};
		}
	}

	public Transform viewPoint;
	public Transform targetPos;
	public int generations;
	public float maxOffset;
	public Material boltMaterial;
	public float boltWidth;
	
	public bool scriptedBolt = false;
	public int scriptedRandomSeed = 0;

	[Range(0f, 1f)]
	public float branchDimmming;
	[Range(0f, 1f)]
	public float branchProbability;
	
	/// <summary>
	/// Write-only; clearing the block first drops the previous color so that only the new one is
	/// applied.
	/// </summary>
	public Color color {
		set {
			block.Clear();
			block.AddColor("_BoltColor", value);
		}
	}
	
	MaterialPropertyBlock block;
	
	Mesh mesh;
		
	void Awake() {
		ResetColor();
	}
	
	void OnDestroy() {
		mesh.DestroyEditorSafe();
		mesh = null;
	}
	
	public void ResetColor() {
		block = new MaterialPropertyBlock();
		block.AddColor("_BoltColor", Color.white);
	}
	
	public void Generate(bool scripted) {
		if (scripted && scriptedRandomSeed != 0)
		{
			// A nonzero seed makes a scripted bolt repeat the same shape by setting the global
			// Unity random state; a seed of 0 leaves that state untouched.
			UnityEngine.Random.seed = scriptedRandomSeed;
		}
		
		BoltGenerator bg = new BoltGenerator(this);
		// The previous mesh is destroyed before it is replaced, so repeated generation does not
		// pile up meshes.
		if (mesh != null) mesh.DestroyEditorSafe();
		mesh = bg.GetMesh();
	}
	
	public void Update() {
		if (mesh != null) {
			// The identity matrix is used because the vertices were built from world positions;
			// nothing is drawn until Generate has run.
			Graphics.DrawMesh(mesh, Matrix4x4.identity, boltMaterial, 0, null, 0, block);
		}
	}
}
