/*
 * Saves and restores the visibility and opacity of every viewer object in a scene as a stack of
 * numbered snapshots shared by the whole process. Push records the current state and returns an
 * id. Pop(id) discards newer snapshots and restores the one with that id. A snapshot covers only
 * the objects that were present when it was pushed.
 */
using System.Collections.Generic;

using DentalBaseDotNet;

namespace EvreNor.SmileDesign
{
	public class VisualPropertyStack
	{
		public class VisualProperties
		{
			/// <summary>
			/// Matched by Pop. The single-argument constructor leaves it at 0.
			/// </summary>
			public int id;

			private Scene scene;
			private List<VisualProperty> visualProperties;

			public VisualProperties(Scene scene)
			{
				id         = 0;
				this.scene = scene;

				Store();
			}

			public VisualProperties(int id, Scene scene)
			{
				this.id    = id;
				this.scene = scene;

				Store();
			}

			protected void Store()
			{
				visualProperties = new List<VisualProperty>();

				foreach (ViewerObject viewerObject in scene.ViewerObjects)
				{
					visualProperties.Add(new VisualProperty(viewerObject));
				}
			}

			public void Restore()
			{
				foreach (VisualProperty visualProperty in visualProperties)
				{
					visualProperty.Restore();
				}
			}

			class VisualProperty
			{
				private ViewerObject viewerObject;

				private bool Visible;
				private double Opacity;

				public VisualProperty(ViewerObject viewerObject)
				{
					this.viewerObject = viewerObject;

					Visible = viewerObject.Visible;
					Opacity = viewerObject.Opacity;
				}

				public void Restore()
				{
					viewerObject.Opacity = Opacity;
					viewerObject.Visible = Visible;
				}
			}
		}

		// ------------------------------------------------------------------------------

		static int                            nextId;
		/// <summary>
		/// Shared by all callers. It is created on the first Push, so Pop returns early until then.
		/// </summary>
		static Stack<VisualProperties> visualPropertyStack;

		public static int Push(Scene scene)
		{
			if (visualPropertyStack == null)
			{
				visualPropertyStack = new Stack<VisualProperties>();
			}

			lock (visualPropertyStack)
			{
				// Ids start at 0 and increase with each Push, so negative ids passed to Pop are
				// never valid.
				int id = nextId++;

				visualPropertyStack.Push(new VisualProperties(id, scene));

				return id;
			}
		}

		public static void Pop(int id)
		{
			if ((visualPropertyStack == null) ||
				(visualPropertyStack.Count == 0) ||
				(id < 0))
			{
				return;
			}

			lock (visualPropertyStack)
			{
				// The id is searched for first so that an unknown id leaves the stack untouched,
				// rather than emptying it while looking.
				bool idExists = false;

				foreach (VisualProperties visualProperayStackEntry in visualPropertyStack)
				{
					if (visualProperayStackEntry.id == id)
					{
						idExists = true;
						break;
					}
				}

				if (!idExists)
				{
					return;
				}

				// Newer snapshots above the target are popped without being restored. For example,
				// after pushes 0, 1 and 2, Pop(1) drops 2, restores 1 and keeps 0.
				while (visualPropertyStack.Count > 0)
				{
					VisualProperties visualProperties = visualPropertyStack.Pop();

					if (visualProperties.id == id)
					{
						visualProperties.Restore();

						return;
					}
				}
			}
		}
	}
}
