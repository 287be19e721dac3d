// Stand-in for UnityEngine.MeshFilter (Unity engine): holds the mesh a MeshRenderer would draw; mesh gives this filter its own copy as Unity does.
using System;

namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		Mesh shared;
		[NonSerialized] bool owned;

		public Mesh sharedMesh
		{
			get { return shared; }
			set
			{
				shared = value;
				owned = false;
			}
		}

		public Mesh mesh
		{
			get
			{
				if(shared == null)
				{
					shared = new Mesh();
					owned = true;
				}
				else if(!owned)
				{
					Mesh copy = Object.Instantiate(shared);
					copy.name = shared.name + " Instance";
					shared = copy;
					owned = true;
				}
				return shared;
			}
			set { sharedMesh = value; }
		}
	}
}
