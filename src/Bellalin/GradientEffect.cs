/*
 * A UI mesh effect that tints a graphic with a vertical gradient. ModifyMesh pulls the triangle
 * vertex stream, ModifyVertices recolours that list in place, and the mesh is rebuilt from the
 * edited list; lists under four vertices are left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Bellalin
{
	[AddComponentMenu("UI/Bellalin UI/Gradient")]
	public class GradientEffect : BaseMeshEffect
	{
		public Color top = Color.white;
		public Color bottom = Color.white;
		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive())
				return;
			
			var output = new List<UIVertex>();
			vh.GetUIVertexStream(output);
			ModifyVertices(output);
			vh.Clear();
			vh.AddUIVertexTriangleStream(output);
		}
		
		public void ModifyVertices(List<UIVertex> vertexList)
		{
			if (!IsActive() || vertexList.Count < 4)
				return;

			// Exactly six vertices form one quad as two triangles, so colours are replaced
			// outright: indices 1 to 3 take top and 0, 4 and 5 take bottom.
			if(vertexList.Count == 6)
			{
				SetVertexColor(vertexList, 0, bottom);
				SetVertexColor(vertexList, 1, top);
				SetVertexColor(vertexList, 2, top);
				SetVertexColor(vertexList, 3, top);
				SetVertexColor(vertexList, 4, bottom);
				SetVertexColor(vertexList, 5, bottom);
			}
			else
			{
				float bottomY, topY, uiElementHeight;
				UIVertex vertex;
				// Find the Y position to use on the calculation from the vertexs
				var vertexToCheck = vertexList[vertexList.Count - 1];
				bottomY = vertexToCheck.position.y;
				
				vertexToCheck = vertexList[0];
				topY = vertexToCheck.position.y;
				
				//Calculate the height
				uiElementHeight = topY - bottomY;
				
				//Change the color of the vertex
				for (int i = 0; i < vertexList.Count; i++)
				{
					vertex = vertexList[i];
					// The last vertex sets bottomY and the first sets topY, and the existing
					// colour is multiplied by the blend; a vertex halfway between them gets the
					// even mix of bottom and top.
					vertex.color = (Color)vertex.color * Color.Lerp(bottom, top, (vertex.position.y - bottomY) / uiElementHeight);
					vertexList[i] = vertex;
				}
			}
		}

		private void SetVertexColor(List<UIVertex> vertexList, int index, Color color)
		{
			UIVertex vertex = vertexList[index];
			vertex.color = color;
			vertexList[index] = vertex;
		}
	}
}
