/*
 * Fills an object's fields by reflection from the hierarchy under a parent GameObject. GameObject
 * fields marked GameObjectToGet are filled, and so are Component fields selected by ComponentToGet
 * or by a class-level ComponentsAllToGet. Each is found among the parent's transforms by field
 * name, or through IgGameObjectReference when a ReferenceName attribute gives a reference. The
 * result is true only if every required field was found, and any exception yields false.
 */
using UnityEngine;
using System;
using System.Reflection;

public class IgPrefabClassConstructor
{
    public static string gameObjectTypeName = typeof( GameObject ).Name;

    public virtual bool Initialization( GameObject parent )
    {
        return Initialization( this, parent );
    }
    public static bool Initialization( object obj, GameObject parent )
    {
        try
        {
            if ( parent == null ) return false;

            Type t = obj.GetType();

            FieldInfo[] fis = TypeHelper.GetFields( t, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );

            // An object with no instance fields, or a parent with no transforms, yields false
            // rather than true.
            if ( fis == null || fis.Length == 0 ) return false;

            // Includes the parent itself and inactive descendants.
            Transform[] gos = parent.GetComponentsInChildren<Transform>( true );

            if ( gos == null || gos.Length == 0 ) return false;

            bool bAllOk = true;

            bool bComponentsAllToGet = TypeHelper.IsDefined( t, typeof( ComponentsAllToGet ), true );

            for ( int i = 0; i < fis.Length; ++i )
            {
                Type fit = fis[i].FieldType;
                if ( fit == null )
                    continue;

                if ( fit.Name == gameObjectTypeName
                     &&
                     TypeHelper.IsDefined( fis[i], typeof(GameObjectToGet), false ) )
                {
                    string _name = string.Empty;

                    {
                        GameObject go = null;

                        // GetName returns true for a plain field-name lookup in the hierarchy, and
                        // false when a ReferenceName attribute supplies a reference name to
                        // resolve globally.
                        if ( GetName(fis[i], out _name) == true )
                        {
                            go = FindGo( gos, _name );
                        }
                        else
                        {
                            go = IgGameObjectReference.Find( _name );
                        }

                        if ( go == null )
                            bAllOk = false;
                        else
                            fis[i].SetValue(obj, go);
                    }
                }
                else
                if ( TypeHelper.IsSubclassOf(fit, typeof(Component)) )
                {
                    // bJustGet is true when ComponentJustGet is absent, and such fields are looked
                    // up by name. With ComponentJustGet, the first transform whose object carries
                    // that component type is used instead.
                    bool bJustGet = !TypeHelper.IsDefined( fis[i], typeof( ComponentJustGet ), true );

                    // A field is skipped unless the class has ComponentsAllToGet or the field has
                    // ComponentToGet. ComponentNotToGet excludes it in either case.
                    if ( !bComponentsAllToGet && !TypeHelper.IsDefined( fis[i], typeof( ComponentToGet ), true ) ) continue;
                    if (  TypeHelper.IsDefined( fis[i], typeof( ComponentNotToGet ), true ) ) continue;

                    // With ComponentCanNotToGet, a missing component leaves bAllOk unchanged and
                    // the field keeps its previous value.
                    bool bCanNotToGet = TypeHelper.IsDefined( fis[i], typeof( ComponentCanNotToGet ), true );

                    Component c = null;

                    if ( bJustGet )
                    {
                        string _name = string.Empty;
                        if ( GetName( fis[i], out _name ) == true )
                        {
                            var go = FindGo( gos, _name );
                            if ( go == null )
                            {
                                if ( !bCanNotToGet )
                                    bAllOk = false;
                                // A missing named object skips the field here, so GetComponent is
                                // never called on null.
                                continue;
                            }
                            c = go.GetComponent( fit );
                        }
                        else
                        {
                            c = IgGameObjectReference.Find( _name, fit );
                        }
                    }
                    else
                    {
                        c = FindComponent( gos, fit );
                    }
                    if ( c == null )
                    {
                        if ( !bCanNotToGet )
                            bAllOk = false;
                    }
                    else
                        fis[i].SetValue(obj, c);
                }
            }
            // False if any required field stayed unfilled. Fields found before and after a miss
            // are still assigned.
            return bAllOk;
        }
        catch (Exception)
        {
        }
        return false;
    }

    private static bool GetName( FieldInfo fi, out string name )
    {
        object[] atts = TypeHelper.GetCustomAttributes( fi, false );
        name = fi.Name;
        // Any attribute other than ReferenceName is passed over, and the first ReferenceName found
        // sets the name.
        if ( atts == null || atts.Length == 0 ) return true;
        foreach ( object att in atts )
        {
            ReferenceName rn = att as ReferenceName;
            if ( rn == null ) continue;
            name = rn.reference;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the first match in GetComponentsInChildren order, so duplicate names resolve to the
    /// earliest one.
    /// </summary>
    static GameObject FindGo( Transform[] gos, string _name )
    {
        if ( gos == null || gos.Length == 0 ) return null;

        for ( int i = 0; i < gos.Length; ++i )
        {
            if ( gos[i].gameObject != null && gos[i].gameObject.name == _name )
                return gos[i].gameObject;
        }
        return null;
    }

    /// <summary>
    /// Returns the component from the first transform, in the same order, whose object has a
    /// component of type t.
    /// </summary>
    static Component FindComponent( Transform[] gos, Type t )
    {
        if ( gos == null || gos.Length == 0 ) return null;
        for ( int i = 0; i < gos.Length; ++i )
        {
            if ( gos[i].gameObject == null ) continue;
            Component c = gos[i].gameObject.GetComponent( t );
            if ( c != null ) return c;
        }
        return null;
    }
}
