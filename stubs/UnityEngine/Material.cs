// Stand-in for UnityEngine.Material (Unity engine): plain, holds its shader and the properties the code sets (colours, textures with offset and scale, numbers); draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		[Serializable]
		internal sealed class Property
		{
			public string name = "";
			public Color color = Color.white;
			public float number;
			public Texture texture;
			public Vector2 offset;
			public Vector2 scale = new Vector2(1f, 1f);
		}

		Shader materialShader;
		List<Property> properties = new List<Property>();

		internal Material()
		{
		}

		public Material(Shader shader)
		{
			materialShader = shader;
		}

		public Material(Material source)
		{
			if(source == null)
				return;
			name = source.name;
			materialShader = source.materialShader;
			foreach(Property p in source.properties)
			{
				Property copy = Find(p.name, true);
				copy.color = p.color;
				copy.number = p.number;
				copy.texture = p.texture;
				copy.offset = p.offset;
				copy.scale = p.scale;
			}
		}

		Property Find(string propertyName, bool create)
		{
			foreach(Property p in properties)
			{
				if(p.name == propertyName)
					return p;
			}
			if(!create)
				return null;
			Property added = new Property();
			added.name = propertyName ?? "";
			properties.Add(added);
			return added;
		}

		public Shader shader
		{
			get { return materialShader; }
			set { materialShader = value; }
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureOffset
		{
			get
			{
				Property p = Find("_MainTex", false);
				return p != null ? p.offset : Vector2.zero;
			}
			set { SetTextureOffset("_MainTex", value); }
		}

		public Vector2 mainTextureScale
		{
			get
			{
				Property p = Find("_MainTex", false);
				return p != null ? p.scale : new Vector2(1f, 1f);
			}
			set { SetTextureScale("_MainTex", value); }
		}

		public bool HasProperty(string propertyName)
		{
			return propertyName == "_Color" || propertyName == "_MainTex" || Find(propertyName, false) != null;
		}

		Color GetColor(string propertyName)
		{
			Property p = Find(propertyName, false);
			return p != null ? p.color : Color.white;
		}

		public void SetColor(string propertyName, Color color)
		{
			Find(propertyName, true).color = color;
		}

		public Texture GetTexture(string propertyName)
		{
			Property p = Find(propertyName, false);
			return p != null ? p.texture : null;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			Find(propertyName, true).texture = texture;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			Find(propertyName, true).offset = offset;
		}

		public void SetTextureScale(string propertyName, Vector2 scale)
		{
			Find(propertyName, true).scale = scale;
		}

		public void SetFloat(string propertyName, float value)
		{
			Find(propertyName, true).number = value;
		}

		public bool SetPass(int pass)
		{
			return true;
		}
	}
}
