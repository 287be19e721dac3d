/*
 * Pairs objects by a shared index string and parents one under the other. Each connector registers
 * in a static array in Awake, so peers loaded together can be found by Start. A source attaches
 * itself under the first matching non-source, and a non-source pulls in the first matching source
 * not yet connected, which keeps an attached source from being taken twice.
 */
using UnityEngine;
using System;

[AddComponentMenu("IG/GameObject Connector")]
public class IgGameObjectConnector : MonoBehaviour 
{
    [SerializeField] string index = string.Empty;
    [SerializeField] bool source;

    bool connected;
	
	static IgGameObjectConnector[] references;

	public string GetIndex() { return index; }
	public void Setup(string _index, bool _source)
    {
        index = _index;
        source = _source;
    }

    void Awake()
    {
		IgUtils.ArrayAppendUnique(ref references, this);
    }

    void Start()
    { 
        if (string.IsNullOrEmpty(index)) return;

        if (source)
        {
            ConnectTo(this, Find(index, obj => !obj.source));
        }
        else
        {
            ConnectTo(Find(index, obj => obj.source && !obj.connected), this);
        }
    }
    
    static IgGameObjectConnector Find(string id, Func<IgGameObjectConnector, bool> cond)
    {
        if (references == null) return null;

        return Array.Find(references, obj => obj != null && obj.gameObject != null && obj.gameObject.transform != null && obj.tag != IgGUIManager.destroyTag && obj.index == id && cond(obj));
	}
    
    static void ConnectTo(IgGameObjectConnector s, IgGameObjectConnector to)
    {
        if (s == null || to == null) return;
        // World position and rotation are saved and restored so that reparenting leaves the object
        // where it was. The target then receives OnGameObjectConnect, and any exception from it is
        // ignored.
        Vector3 position = s.gameObject.transform.position;
        Quaternion rotation = s.gameObject.transform.rotation;
        Radical.SetParentRadical(s.gameObject.transform, to.gameObject.transform);
        s.gameObject.transform.position = position;
        s.gameObject.transform.rotation = rotation;
        s.connected = true;

        try
        {
            to.gameObject.SendMessage("OnGameObjectConnect", s, SendMessageOptions.DontRequireReceiver);
        }
        catch
        {
        }
    }

    void OnDestroy()
    {
		IgUtils.ArrayRemove(ref references, this);
    }
}
