/*
 * Draws a row of LightCount flat quads as one mesh in the local XZ plane, lighting quads from
 * ValueGradient according to Value and colouring the rest with LightOffColor. A change to Value is
 * picked up in Update, and in the editor also through ExecuteInEditMode and OnValidate, and each
 * change rebuilds the mesh colours. Vegas runs a chaser animation that writes its own colours into
 * the same mesh for a given number of seconds; Update only replaces them when Value changes.
 * Vertex, UV, colour and index arrays are cached, and the triangles are reassigned only when
 * LightCount changes their size.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class LightMeter : MonoBehaviour
{
	public enum MeterType
	{
		Normal,
		Mirrored,
	};
	
	/// <summary>
	/// Mirrored lights outward from the centre as Value grows; Normal lights from the first light
	/// to the last.
	/// </summary>
	public MeterType MeterStyle = MeterType.Mirrored;
	public Vector2 LightSize = Vector2.one;
	public int LightCount = 10;

	private Mesh m_Mesh;
	public Gradient ValueGradient; 
	public Gradient VegasGradient;
	public Color LightOffColor = Color.black;
	
	[Range(0f,1f)]
	public float Value = 0f;
	/// <summary>
	/// The last Value drawn, so Update rebuilds only when Value actually moves.
	/// </summary>
	private float m_CachedValue = 0f;
	
	/// <summary>
	/// While paused, VegasBlink neither advances its time nor steps its pattern, which freezes the
	/// animation.
	/// </summary>
	private bool m_Paused = false;
	
	// Use this for initialization
	void Start ()
	{
		_rebuildMesh();
	}
	
	void Update()
	{
		if (m_CachedValue != Value)
		{
			m_CachedValue = Value;
			_rebuildMesh();
		}
	}
	
	public void SetPaused(bool p)
	{
		m_Paused = p;
	}
	
	public void Vegas(float seconds)
	{
		// Started by name so StopVegas can stop it by the same name.
		StartCoroutine("VegasBlink", seconds);
	}
	
	public void StopVegas()
	{
		StopCoroutine("VegasBlink");
	}
	
	private Color[] m_LightColors;
	private IEnumerator VegasBlink(float seconds)
	{
		float elapsed = 0f;
		// offset is the pattern's period. For 3 seconds, offset is 4 and count is 3, so each group
		// of four lights has three lit and one dark, and x starts at -4.
		int offset = Mathf.CeilToInt(seconds) + 1;
		int count = offset - 1;
		int x = -offset;
		int sec = 0;
		
		if (m_LightColors == null || m_LightColors.Length != LightCount)
		{
			m_LightColors = new Color[LightCount];
		}
		
		int moveCount = 0;
		
		while (elapsed < seconds)
		{
			// The pattern steps once every three unpaused frames; the first step comes on the
			// fourth frame.
			if (moveCount > 2)
			{
				moveCount = 0;
				// Starting at a negative x, ceil(LightCount/offset)+1 groups are needed to cover
				// the whole row. For 10 lights and offset 4, groups start at -4, 0, 4 and 8 on the
				// first step.
				for (int set = 0; set <= Mathf.CeilToInt((float)LightCount/(float)offset); set++)
				{
					int startIdx = x + (set*offset);
					for (int o=0; o<offset; o++)
					{
						int idx = startIdx + o;
						if (idx >= 0 && idx < LightCount)
						{
							float prog = (float)idx/((float)LightCount-1f);
							// The first count lights of each group take the gradient colour at
							// their position along the row; the rest are dark.
							m_LightColors[idx] = (o < count) ? VegasGradient.Evaluate(prog) : LightOffColor;
						}
					}
				}
			
				_rebuildMesh(m_LightColors);
				x += 1;
			
				// x cycles from -offset to -1 and wraps, so the groups march one light per step
				// and repeat every offset steps.
				if (x >= 0)
				{
					x = -offset;
				}
			}
			
			if (!m_Paused)
			{
				elapsed += Time.deltaTime;
				moveCount += 1;
			}
			yield return null;
			
			// Each whole second removes one lit light per group, never going below zero. For 3
			// seconds the lit run goes 3, 2, 1, and reaches 0 as the loop ends.
			int newSec = Mathf.FloorToInt(elapsed);
			if (newSec > sec)
			{
				sec = newSec;
				count--;
				if (count < 0)
				{
					count = 0;
				}
			}
		}
	}
		
	private void OnValidate()
	{
		_rebuildMesh();
	}
	
	/// <summary>
	/// Needs a MeshFilter on the same object.
	/// </summary>
	private void _createMesh()
	{
		m_Mesh = new Mesh();
		MeshFilter mf = GetComponent<MeshFilter>();
		mf.mesh = m_Mesh;
	}
	
	private void _rebuildMesh()
	{
		if (m_LightColors == null || m_LightColors.Length != LightCount)
		{
			m_LightColors = new Color[LightCount];
		}
		
		for (int i=0; i<LightCount; i++)
		{
			m_LightColors[i] = _getColorForLight(i);
		}
		
		_rebuildMesh(m_LightColors);
	}
	
	private Vector3[] m_Positions;
	private Vector2[] m_UVs;
	private Color[] m_Colors;
	private int[] m_Indices;
	
	/// <summary>
	/// Each light uses four vertices and six indices, which make two triangles.
	/// </summary>
	private void _rebuildMesh(Color[] lightCols)
	{
		bool createMesh = false;
		
		if (m_Mesh == null)
		{
			_createMesh();
			createMesh = true;
		}
		
		if (m_Positions == null || m_Positions.Length != LightCount*4)
		{
			m_Positions = new Vector3[LightCount*4];
			createMesh = true;
		}
		
		if (m_UVs == null || m_UVs.Length != LightCount*4)
		{
			m_UVs = new Vector2[LightCount*4];
			createMesh = true;
		}
		
		if (m_Colors == null || m_Colors.Length != LightCount*4)
		{
			m_Colors = new Color[LightCount*4];
			createMesh = true;
		}
		
		if (m_Indices == null || m_Indices.Length != LightCount*6)
		{
			m_Indices = new int[LightCount*6];
			createMesh = true;
		}
		
		for (int i=0; i<LightCount; i++)
		{
			// Centres the row; e.g. 10 lights of width 1 puts centres at -4.5 to 4.5, 3 lights at -1 to 1.
			Vector3 center = new Vector3(-LightCount*0.5f*LightSize.x+(i*LightSize.x) + LightSize.x*0.5f,0f,0f);
			
			// Corners in the order front-left, front-right, back-left, back-right; the indices
			// below form triangles (0,1,2) and (1,3,2) from them.
			m_Positions[i*4] = center + new Vector3(-LightSize.x*0.5f, 0f, LightSize.y*0.5f);
			m_Positions[i*4+1] = center + new Vector3(LightSize.x*0.5f, 0f, LightSize.y*0.5f);
			m_Positions[i*4+2] = center + new Vector3(-LightSize.x*0.5f, 0f, -LightSize.y*0.5f);
			m_Positions[i*4+3] = center + new Vector3(LightSize.x*0.5f, 0f, -LightSize.y*0.5f);

			m_UVs[i*4] = new Vector2(0f,0f);
			m_UVs[i*4+1] = new Vector2(1f,0f);
			m_UVs[i*4+2] = new Vector2(0f,1f);
			m_UVs[i*4+3] = new Vector2(1f,1f);

			Color col = lightCols[i];
			m_Colors[i*4] = col;
			m_Colors[i*4+1] = col;
			m_Colors[i*4+2] = col;
			m_Colors[i*4+3] = col;

			m_Indices[i*6] = i*4;
			m_Indices[i*6+1] = i*4+1;
			m_Indices[i*6+2] = i*4+2;
			m_Indices[i*6+3] = i*4+1;
			m_Indices[i*6+4] = i*4+3;
			m_Indices[i*6+5] = i*4+2;
		}
		
		// Clearing only when the layout changed avoids assigning vertices of a new size against
		// old triangles; triangles depend only on LightCount, so they are set only then.
		if (createMesh)
		{
			m_Mesh.Clear();
		}
		
		m_Mesh.vertices = m_Positions;
		m_Mesh.uv = m_UVs;
		m_Mesh.colors = m_Colors;
		if (createMesh)
		{
			m_Mesh.triangles = m_Indices;
		}
	}
	
	private Color _getColorForLight(int l)
	{
		switch(MeterStyle)
		{
		case MeterType.Mirrored:
			// With 10 lights the centre is 5; light 4 gets rel -1, then 0 after the even-count
			// shift, so lights 4 and 5 both sit at distance 0. Lights 0 and 9 reach distance 4,
			// giving rel01 0.8. A Value of 0.5 lights distances 0 to 2, which is the middle six
			// lights.
			int center = Mathf.FloorToInt((float)LightCount/2.0f);
			bool isEven = (LightCount % 2 == 0);
			int rel = l - center;
			if (rel < 0 && isEven)
			{
				rel += 1;
			}
			rel = Mathf.Abs(rel);
			float rel01 = (float)rel/((float)LightCount/2.0f);
			return (rel01 < Value) ? ValueGradient.Evaluate(rel01) : LightOffColor;
			
		case MeterType.Normal:
			// With 10 lights and Value 0.5, lights 0 to 4 (v up to 0.44) are lit. The last light
			// is forced to 1.01, so it stays off while Value is within its 0 to 1 range.
			float v = (float)l/(float)(LightCount-1);
			if (l == (LightCount-1))
			{
				v = 1.01f;
			}
			return (v < Value) ? ValueGradient.Evaluate(v) : LightOffColor;
		}
		return LightOffColor;
	}
}
