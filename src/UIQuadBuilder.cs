/*
 * Builds a Unity mesh of textured, tinted quads for a UIRect and rebuilds it when marked dirty.
 * Subclasses override rebuildQuads and call addQuad for each quad; addQuad shifts the rect by the
 * pivot offset, trims it to the clipping rect and appends four vertices and six indices to shared
 * temporary lists. rebuild clears those lists, runs rebuildQuads and copies the results into the
 * mesh. markDirty(false) defers this to the next Update, while markDirty(true) rebuilds at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIQuadBuilder : UIRect
{
	/// <summary>
	/// Starts true so the first Update builds a mesh; Update clears it after rebuilding.
	/// </summary>
	protected bool Dirty = true;
	/// <summary>
	/// Quads added since the last rebuild; it is the base for each new quad's vertex indices.
	/// </summary>
	private int QuadCount = 0;
	private Mesh QuadMesh;
	private List<Vector3> TempPositions = new List<Vector3>();
	private List<Vector2> TempUVs = new List<Vector2>();
	private List<Color> TempColors = new List<Color>();
	private List<Vector4> TempTangents = new List<Vector4>();
	private List<int> TempIndices = new List<int>();
	/// <summary>
	/// Reused across rebuilds and handed to the mesh; sized for one quad until a rebuild produces a
	/// different count.
	/// </summary>
	private Vector3[] m_Positions = new Vector3[4];
	private Vector2[] m_UVs = new Vector2[4];
	private Color[] m_Colors = new Color[4];
	private Vector4[] m_Tangents = new Vector4[4];
	private int[] m_Indices = new int[6];

	public UIQuadBuilder ()
	{
	}

	protected virtual void OnInit()
	{	
	}
	
	/// <summary>
	/// The mesh must exist before the immediate rebuild clears it; OnInit runs only after the first
	/// build.
	/// </summary>
	protected void Start()
	{
		makeMesh();
		markDirty(true);
		OnInit();
	}

	protected virtual void OnUpdate()
	{
	}
	
	private void Update()
	{
		// Runs before the dirty check, so anything it changes is rebuilt in the same frame.
		OnUpdate();
		if(Dirty)
		{
			makeMesh(); // just in case
			rebuild();
			Dirty = false;
		}
	}

	/// <summary>
	/// Rebuilds at once in any mode and, unlike the base version, sends no message.
	/// </summary>
	public override void OnClipsToParentChange()
	{
		markDirty(true);
		return;
	}

	protected virtual void OnMarkDirty()
	{		
	}

	public override void markDirty (bool rebuildImmediate = false)
	{
		// The base call marks child UIRects and sends OnMarkDirty before this object's own hook
		// and rebuild run.
		base.markDirty(rebuildImmediate);

		OnMarkDirty();

		if(!rebuildImmediate)
		{
			Dirty = true;
		}
		else
		{
			makeMesh(); // just in case
			rebuild();
		}
	}

	/// <summary>
	/// Creates the mesh only once but reassigns it to the GameObject's MeshFilter on every call.
	/// </summary>
	private void makeMesh()
	{
		if(QuadMesh == null)
		{
			QuadMesh = new Mesh();
		}

		GetComponent<MeshFilter>().sharedMesh = QuadMesh;
	}

	/// <summary>
	/// Detaches the mesh before destroying it; the null field makes the next makeMesh create a
	/// fresh one.
	/// </summary>
	protected void destroyMesh()
	{
		GetComponent<MeshFilter>().sharedMesh = null;
		Destroy(QuadMesh);
		QuadMesh = null;
	}

	private void rebuild()
	{
		// Clearing first lets the new vertex count differ from the old one without old triangles
		// pointing past it; QuadCount restarts indices at zero.
		QuadMesh.Clear();
		QuadCount = 0;

		TempPositions.Clear();
		TempUVs.Clear();
		TempColors.Clear();
		TempIndices.Clear();
		TempTangents.Clear();

		rebuildQuads();

		// CopyTo needs arrays at least as long as the lists, so they are resized when the vertex
		// count changes; the other arrays follow that count because addQuad grows all lists
		// together.
		if(m_Positions.Length != TempPositions.Count)
		{
			m_Positions = new Vector3[TempPositions.Count];
			m_UVs = new Vector2[TempUVs.Count];
			m_Colors = new Color[TempColors.Count];
			m_Indices = new int[TempIndices.Count];
		}

		TempPositions.CopyTo(m_Positions);
		TempUVs.CopyTo(m_UVs);
		TempColors.CopyTo(m_Colors);
		TempIndices.CopyTo(m_Indices);
		// Vertices are assigned before triangles so every index is in range when triangles are
		// set.
		QuadMesh.vertices = m_Positions;
		QuadMesh.colors = m_Colors;
		QuadMesh.uv = m_UVs;
		QuadMesh.triangles = m_Indices;

		QuadMesh.RecalculateNormals();

		// Unity expects one tangent per vertex, so when used, setTangentsForPreviousQuad must
		// follow every added quad.
		if(TempTangents.Count > 0)
		{
			if(m_Tangents.Length != TempTangents.Count)
			{
				m_Tangents = new Vector4[TempTangents.Count];
			}

			TempTangents.CopyTo(m_Tangents);
			QuadMesh.tangents = m_Tangents;
		}

		QuadMesh.RecalculateBounds();
	}

	protected virtual void rebuildQuads()
	{	
	}

	protected bool addQuad(Rect posRect, Rect uvRect, Color color, bool clipToBounds = true)
	{
		Vector2[] uvs = new Vector2[4] { Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero }; // the order here is kind of arbitrary -- addQuad(Rect, Vector[4], Color, Boolean) just needs to use the same order
		
		// uvRect.y + height is the top edge: (0,0,0.5,1) gives top-left (0,1), bottom-left (0,0),
		// top-right (0.5,1), bottom-right (0.5,0).
		uvs[0] = new Vector2(uvRect.x, uvRect.y + uvRect.height);
		uvs[1] =  new Vector2(uvRect.x, uvRect.y);
		uvs[2] =  new Vector2(uvRect.x + uvRect.width, uvRect.y + uvRect.height);
		uvs[3] =  new Vector2(uvRect.x + uvRect.width, uvRect.y);

		return addQuad(posRect, uvs, color, clipToBounds);
	}

	protected bool addQuad(Rect posRect, Vector2[] uvs, Color color, bool clipToBounds = true)
	{
		Color[] colors = new Color[4]{ color, color, color, color };
		return addQuad(posRect, uvs, colors, clipToBounds);
	}

	protected bool addQuad(Rect posRect, Vector2[] uvs, Color[] colors, bool clipToBounds = true)
	{
		// A culled quad returns false before anything is added, leaving QuadCount and the buffers
		// unchanged.
		int quadIndex = QuadCount;

		Vector2 offset = getPivotAnchorOffset();
		posRect.x += offset.x;
		posRect.y += offset.y;

		if(clipToBounds)
		{
			// only cull posRect, change uvs accordingly
			bool intersects = clipQuad(ref posRect, ref uvs, getClippingRect());
			if(!intersects)
			{
				return false;
			}
		}

		// order is so everything is condensed
		TempPositions.Add(new Vector3(posRect.x, -posRect.y));
		TempPositions.Add(new Vector3(posRect.x, -posRect.y - posRect.height));
		TempPositions.Add(new Vector3(posRect.x + posRect.width, -posRect.y));
		TempPositions.Add(new Vector3(posRect.x + posRect.width, -posRect.y - posRect.height));
		
		// UVs and colors follow the vertex order above: top-left, bottom-left, top-right,
		// bottom-right, with y negated because rect y grows downward.
		TempUVs.Add(new Vector2(uvs[0].x, uvs[0].y));
		TempUVs.Add(new Vector2(uvs[1].x, uvs[1].y));	
		TempUVs.Add(new Vector2(uvs[2].x, uvs[2].y));
		TempUVs.Add(new Vector2(uvs[3].x, uvs[3].y));

		TempColors.Add(colors[0]);
		TempColors.Add(colors[1]);
		TempColors.Add(colors[2]);
		TempColors.Add(colors[3]);

		// Two triangles, offset by four per quad; the second quad uses 4,6,5 and 6,7,5.
		TempIndices.Add(quadIndex * 4 + 0);
		TempIndices.Add(quadIndex * 4 + 2);
		TempIndices.Add(quadIndex * 4 + 1);

		TempIndices.Add(quadIndex * 4 + 2);
		TempIndices.Add(quadIndex * 4 + 3);
		TempIndices.Add(quadIndex * 4 + 1);

		QuadCount++;

		return true;
	}

	/// <summary>
	/// Adds one tangent for each of the last quad's four vertices; call it only after an addQuad
	/// that returned true.
	/// </summary>
	protected void setTangentsForPreviousQuad(Vector4 tan)
	{
		TempTangents.Add(tan);
		TempTangents.Add(tan);
		TempTangents.Add(tan);
		TempTangents.Add(tan);
	}
	
	protected bool clipQuad(ref Rect posRect, ref Vector2[] uvs, Rect boundingRect)
	{	
		float clipMinX = Mathf.Min(boundingRect.x, boundingRect.x + boundingRect.width);
		float clipMaxX = Mathf.Max(boundingRect.x, boundingRect.x + boundingRect.width);
		float clipMinY = Mathf.Min(boundingRect.y, boundingRect.y + boundingRect.height);
		float clipMaxY = Mathf.Max(boundingRect.y, boundingRect.y + boundingRect.height);
		
		// A quad is dropped only when both of its edges lie beyond the same side.
		if(posRect.x < clipMinX && posRect.x + posRect.width < clipMinX) // true if completely clipped
		{
			return false;
		}
		else if(posRect.x > clipMaxX && posRect.x + posRect.width > clipMaxX) // true if completely clipped
		{
			return false;
		}
		
		if(posRect.y < clipMinY && posRect.y + posRect.height < clipMinY) // true if completely clipped
		{
			return false;
		}
		else if(posRect.y > clipMaxY && posRect.y + posRect.height > clipMaxY) // true if completely clipped
		{
			return false;
		}
		
		// When fully inside, the rect and uvs come back unchanged and no copy is made.
		if(posRect.x >= clipMinX && posRect.x + posRect.width <= clipMaxX && posRect.y >= clipMinY && posRect.y + posRect.height <= clipMaxY)
		{
			return true;
		}

		// Trimmed on a copy, so the caller's array keeps its UVs for any other quad.
		uvs = (Vector2[])uvs.Clone();
		
		if(posRect.x < clipMinX)
		{
			float width = posRect.width;
			// E.g. x -10, width 40, clipMinX 0: off is 10, so the left UVs move a quarter of the
			// way toward the right ones.
			float off = clipMinX - posRect.x;
		
			posRect.x += off;
			posRect.width -= off;

			// top
			uvs[0] = Vector2.Lerp(uvs[0], uvs[2], off / width);
			// bottom
			uvs[1] = Vector2.Lerp(uvs[1], uvs[3], off / width);
		}
		
		// Uses the width left after any left trim, which matches the already-moved left UVs.
		if(posRect.x + posRect.width > clipMaxX)
		{
			float width = posRect.width;
			float off = (posRect.x + posRect.width) - clipMaxX;
			
			posRect.width -= off;

			// top
			uvs[2] = Vector2.Lerp(uvs[2], uvs[0], off / width);
			// bottom
			uvs[3] = Vector2.Lerp(uvs[3], uvs[1], off / width);
		}				
		
		// Vertical trims work the same way, moving top UVs toward bottom ones or back.
		if(posRect.y < clipMinY)
		{
			float height = posRect.height;
			float off = clipMinY - posRect.y;
		
			posRect.y += off;
			posRect.height -= off;

			// left
			uvs[0] = Vector2.Lerp(uvs[0], uvs[1], off / height);
			// right
			uvs[2] = Vector2.Lerp(uvs[2], uvs[3], off / height);
		}
		
		if(posRect.y + posRect.height > clipMaxY)
		{
			float height = posRect.height;
			float off = (posRect.y + posRect.height) - clipMaxY;
			
			posRect.height -= off;

			// left
			uvs[1] = Vector2.Lerp(uvs[1], uvs[0], off / height);
			// right
			uvs[3] = Vector2.Lerp(uvs[3], uvs[2], off / height);
		}
		
		return true;
	}

	private void OnDestroy()
	{
		destroyMesh();
	}
}
