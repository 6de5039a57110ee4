using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Generic;
using Data.Json;
using System.Collections;
using Utility;
using TMPro;
using System;
using Data;

namespace UserInterface.Facility
{
	/// <summary>
	/// For making custom vertices.
	/// </summary>
	public class Editor_VertexMaker : MonoBehaviour
	{
		[SerializeField]
		/// <summary>
		/// Visual crosshair when moving a vertex, creating a vertex, or deleting a vertex.
		/// </summary>
		Texture2D m_CrosshairTexture = default;

		[SerializeField]
		/// <summary>
		/// Visual vertex display.
		/// </summary>
		GameObject m_VertexPrefab = default;

		// Generated visual vertices. To clear these, call UpdateVisualVertices().
		List<GameObject> m_VisualVertices = new List<GameObject>();

		// Saved vertices at the end.
		List<Vector2> m_EditorVertices = new List<Vector2>();

		// The current vertex outline.
		LineRendererUI m_VertexOutline = default;

		// The user entity that we're editing the vertices for.
		UserEntity m_UserEntity = default;

		// The size of the canvas rect transform.
		Vector2 m_DrawSize = default;
		
		// The vertex that is currently selected
		int m_SelectedIndex;

		/// <summary>
		/// Update only runs while the component is enabled, so this flag mirrors Begin and End.
		/// </summary>
		public bool isEditing => enabled;

		public event Action onUpdatedVertices;

		public void Begin(UserEntity userEntity, Vector2 outlineOffset, Vector2 drawSize)
		{
			// Save state
			m_UserEntity = userEntity;
			m_DrawSize = drawSize;
			m_VertexOutline = GetComponent<LineRendererUI>();
			m_VertexOutline.customOffset = outlineOffset;
			
			// Enable logic
			enabled = true;
			// These are local collision vertices in the entity's own units. They are first divided
			// by the model size into the unit range, then scaled up to the draw size.
			m_EditorVertices = new List<Vector2>(userEntity.GetLocalCollisionVertices());

			// Scale the vertices to the correct dimensions
			if (userEntity is UserAircraft)
			{
				var aircraft = (UserAircraft)userEntity;
				for(int i = 0; i < m_EditorVertices.Count; i++)
				{
					// For example, with bodyLength 40 and wingspan 30, the vertex (20, 15) becomes
					// (0.5, 0.5). A draw size of (200, 100) then turns it into (100, 50).
					m_EditorVertices[i] /= new Vector2(aircraft.aircraftModel.bodyLength, aircraft.aircraftModel.wingspan);
				}
			}
			else if(userEntity is UserObstacle)
			{
				var obstacle = (UserObstacle)userEntity;
				for(int i = 0; i < m_EditorVertices.Count; i++)
				{
					m_EditorVertices[i] /= new Vector2(obstacle.Dimensions[0], obstacle.Dimensions[1]);
				}
			}

			// Now multiply by the draw size so that we're working in the draw size coordinate space
			for(int i = 0; i < m_EditorVertices.Count; i++)
			{
				m_EditorVertices[i] *= m_DrawSize;
			}

			// Initialize
			m_VertexOutline.enabled = m_EditorVertices.Count > 1;
			// The outline is an open polyline of Count - 1 segments. No edge is drawn from the
			// last vertex back to the first.
			var vertexLines = GetLines(m_EditorVertices, 2);
			m_VertexOutline.Initialize(vertexLines);

			// Make sure to change the cursor the the visual crosshair
			var offset = new Vector2(m_CrosshairTexture.width / 2, m_CrosshairTexture.height / 2);
			// The hotspot is the texture centre, so the crosshair centre marks the picked point.
			Cursor.SetCursor(m_CrosshairTexture, offset, CursorMode.Auto);
			Debug.Log("VertexMaker: Begin");
		}

		public void End()
		{
			// Clean up
			m_UserEntity = null;
			m_EditorVertices.Clear();
			m_VertexOutline.enabled = false;

			// Stop logic
			enabled = false;
			// The editor vertices are cleared first, so this destroys every visual vertex.
			UpdateVisualVertices();

			// Set cursor back to normal
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			Debug.Log("VertexMaker: End");
		}

		/// <summary>
		/// Only one branch runs per frame. While a vertex is being dragged, key presses are not
		/// handled.
		/// </summary>
		void Update()
		{
			// Check for input
			if (Input.GetMouseButtonDown(0))
			{
				if(!RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.GetComponent<RectTransform>(), Input.mousePosition, null, out var pos))
				{
					// An unmappable point skips the rest of the frame, including the visual sync
					// at the end.
					return;
				}
				// With no vertices this is -1, which the drag branch ignores.
				m_SelectedIndex = GetClosestVertexIndex(pos);
				Debug.Log("VertexMaker: Selected vertex " + m_SelectedIndex);
			}
			else if(Input.GetMouseButtonUp(0))
			{
				// The selection can be -1 here, so the index is checked before logging.
				if(m_SelectedIndex >= 0 && m_SelectedIndex < m_EditorVertices.Count)
					Debug.Log("VertexMaker: Moved vertex to " + m_EditorVertices[m_SelectedIndex]  );
				m_SelectedIndex = -1;
			}
			// On Update but not MouseDown, where you want to move the selected vertex index to that mouse position
			else if(Input.GetMouseButton(0) && m_SelectedIndex >= 0)
			{
				// move a selected vertex
				if(!RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.GetComponent<RectTransform>(), Input.mousePosition, null, out var pos))
				{
					return;
				}
				// The position is already in draw-size space because it is local to the same rect.
				m_EditorVertices[m_SelectedIndex] = pos;
				// update outline
				var vertexLines = GetLines(m_EditorVertices, 2);
				m_VertexOutline.Initialize(vertexLines);
			}
			else if (Input.GetKeyDown(KeyCode.V) || Input.GetKeyDown(KeyCode.I))
			{
				// create new vertex
				if(!RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.GetComponent<RectTransform>(), Input.mousePosition, null, out var pos))
				{
					return;
				}

				// Make sure that it's added for specified vertex
				if(Input.GetKeyDown(KeyCode.I))
				{
					InsertVertex(pos);
				}
				else
				{
					m_EditorVertices.Add(pos);
				}
				
				Debug.Log("VertexMaker: Created vertex at " + pos);

				// update outline
				m_VertexOutline.enabled = m_EditorVertices.Count > 1;
				var vertexLines = GetLines(m_EditorVertices, 2);
				m_VertexOutline.Initialize(vertexLines);
			}
			else if (Input.GetKeyDown(KeyCode.D))
			{
				// delete a vertex near the cursor position
				if(!RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.GetComponent<RectTransform>(), Input.mousePosition, null, out var pos))
				{
					return;
				}
				DeleteVertex(pos);

				// update outline
				m_VertexOutline.enabled = m_EditorVertices.Count > 1;
				var vertexLines = GetLines(m_EditorVertices, 2);
				m_VertexOutline.Initialize(vertexLines);
			}
			else if (Input.GetKeyDown(KeyCode.C))
			{
				// clear all of the vertices
				m_EditorVertices.Clear();
				m_VertexOutline.enabled = false;
			}
			else if (Input.GetKeyDown(KeyCode.S))
			{
				// save the vertices to the database
				// Convert a copy back into the unit range
				Vector2[] unitVertices = m_EditorVertices.ToArray();
				// Only the draw size is divided out, so saved vertices stay in the unit range. The
				// model size is not reapplied.
				for(int i = 0; i < unitVertices.Length; i++)
				{
					unitVertices[i] /= m_DrawSize;
				}

				TeldelixWebRequest<UserDataResponse> request;
				if(m_UserEntity is UserObstacle)
				{
					var obstacleRequest = new CreateVertexRequest(((UserObstacle)m_UserEntity).obstacleType.id, unitVertices);
					request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "updateObstacleVertices.php", obstacleRequest);
				}
				else
				{
					var aircraftRequest = new CreateVertexRequest(((UserAircraft)m_UserEntity).aircraftModel.id, unitVertices);
					request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "updateAircraftVertices.php", aircraftRequest);
				}

				// Input is blocked until the save response arrives.
				GetComponentInParent<CanvasGroup>().interactable = false;
				StartCoroutine(OnSaveVertexResponse(request));
			}
			// This runs every frame, so the visuals follow adds, deletes, moves and clears.
			UpdateVisualVertices();
		}

		/// <summary>
		/// Removes visual vertices which are empty and instantiates new visual vertices which are missing.
		/// </summary>
		void UpdateVisualVertices()
		{
			while(m_VisualVertices.Count > m_EditorVertices.Count)
			{
				var lastIndex = m_VisualVertices.Count - 1;
				var lastVertex = m_VisualVertices[lastIndex];
				Destroy(lastVertex);
				m_VisualVertices.RemoveAt(lastIndex);
			}

			while(m_VisualVertices.Count < m_EditorVertices.Count)
			{
				var vertexGO = Instantiate(m_VertexPrefab);
				vertexGO.transform.SetParent(transform);
				vertexGO.transform.localScale = Vector3.one;
				m_VisualVertices.Add(vertexGO);
			}

			for(int i = 0; i < m_VisualVertices.Count; i++)
			{
				m_VisualVertices[i].GetComponent<RectTransform>().anchoredPosition = m_EditorVertices[i];
			}
		}

		/// <summary>
		/// Inserts a vertex at the closest segment.
		/// </summary>
		void InsertVertex(Vector2 vertex)
		{
			var closestSegmentIndex = 0;
			var minDist = float.MaxValue;

			for(int i = 0; i < m_EditorVertices.Count; i++)
			{
				// Segment i runs from vertex i - 1 to vertex i. For i = 0 it wraps to the closing
				// edge from the last vertex to the first.
				var lastIndex = i - 1;
				if(lastIndex < 0)
				{
					lastIndex = m_EditorVertices.Count - 1;
				}

				var lastVertex = m_EditorVertices[lastIndex];
				var currVertex = m_EditorVertices[i];
				var dist = MathUtility.GetClosestDistanceToSegment(vertex, lastVertex, currVertex);

				// The strict comparison keeps the earliest segment on ties.
				if(dist < minDist)
				{
					closestSegmentIndex = i;
					minDist = dist;
				}
			}

			// Inserting at i puts the point between i - 1 and i. For index 0 it goes before the
			// first vertex. With an empty list it becomes the only vertex.
			m_EditorVertices.Insert(closestSegmentIndex, vertex);
		}

		/// <summary>
		/// Deletes the closest vertex towards the point.
		/// </summary>
		void DeleteVertex(Vector2 pt)
		{
			if(m_EditorVertices.Count == 0)
			{
				return;
			}

			var index = GetClosestVertexIndex(pt);

			m_EditorVertices.RemoveAt(index);
		}

		/// <summary>
		/// Returns the clests vertex index to the passed in vertex
		/// </summary>
		/// <returns>The index of the closest vertex. -1 if there are no vertices</returns>
		int GetClosestVertexIndex(Vector2 pt)
		{
			var closestIndex = -1;
			var minDist = float.MaxValue;

			for(int i = 0; i < m_EditorVertices.Count; i++)
			{
				var dist = Vector2.Distance(pt, m_EditorVertices[i]);
				if(dist < minDist)
				{
					closestIndex = i;
					minDist = dist;
				}
			}

			return closestIndex;
		}

		/// <summary>
		/// Sends the vertices to the database, and reloads the data on success.
		/// If it fails, show a message.
		/// </summary>
		/// <returns>The save vertex response.</returns>
		IEnumerator OnSaveVertexResponse(TeldelixWebRequest<UserDataResponse> request)
		{
			// Queued requests are flushed and drained before this request is sent.
			RequestQueue.Flush();
			yield return new WaitUntil(() => RequestQueue.IsEmpty());
			yield return request.SendWebRequest();

			GetComponentInParent<CanvasGroup>().interactable = true;
			if (request.isError)
			{
				request.LogOut();
				yield break;
			}

			// Only err_numb 1 is treated as success here. Any other value shows an error and
			// editing continues.
			if (request.response.error.err_numb == 1)
			{
				// End re-enables nothing. Input is blocked again below until AppData reloads.
				End();
				Debug.Log("VertexMaker: Save successful!");

				//Disable buttons until we reload the data
				GetComponentInParent<CanvasGroup>().interactable = false;
				AppData.Initialize(this, () =>
				{
					//Enable on data loaded
					GetComponentInParent<CanvasGroup>().interactable = true;
					onUpdatedVertices?.Invoke();
				});
			}
			else
			{
				request.ShowError();
			}
		}

		/// <summary>
		/// Returns the lines used for rendering the vertices, connecting each vertex to the next one.
		/// </summary>
		/// <returns>The lines.</returns>
		/// <param name="vertices">Vertices.</param>
		LineRendererUI.Line[] GetLines(List<Vector2> vertices, float thickness)
		{
			if(vertices.Count < 2)
			{
				// With fewer than two points there is nothing to connect, so no lines are drawn.
				return new LineRendererUI.Line[0];
			}
			else
			{
				LineRendererUI.Line[] lines = new LineRendererUI.Line[vertices.Count - 1];
				for(int i = 1; i < vertices.Count; i++)
				{
					lines[i-1] = new LineRendererUI.Line(vertices[i-1], vertices[i], thickness);
				}
				return lines;
			}
		}
	}

}
