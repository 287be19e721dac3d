/*
 * Builds challenge descriptions from hashtable entries and resolves the named type to a nested
 * class of IgChallenges that derives from IgChallengeCode. Availability checks create a fresh code
 * instance through reflection on each call. Handlers such as IgChallengeUntilMissionComplete
 * return a count or the Fail and Reset markers.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

[SaveGameSerialize]
public sealed class IgChallenge
{
	//
	//		c-tor
	//
	public IgChallenge()
	{
	}

	//
	//		Public methods
	//

	public static IgChallenge	Create( Hashtable desc )
	{
		// The name is uppercased before lookup, so "kill_count" resolves to a nested type
		// KILL_COUNT; a missing or wrong type throws IgChallengeException.
		var	type	= ((string)desc[ "type" ]).ToUpperInvariant();
		var	c		= typeof( IgChallenges ).GetNestedType( type );
		if( c == null || !c.IsSubclassOf( typeof( IgChallengeCode ) ) )
            throw new IgChallengeException( type );

		var	ch		= new IgChallenge();
		ch.type		= c;
		ch.id		= desc[ "id" ].ToString();
		ch.score	= IgUtils.ParseInt(desc[ "score"].ToString());
		ch.condition   = IgUtils.ParseInt(desc[ "condition" ].ToString());
		ch.typicallity = IgUtils.ParseBool(desc[ "typicality"].ToString());
		ch.group	= IgUtils.ParseInt(desc[ "group"].ToString());

		// The pack is optional and matched case-insensitively; an unparseable name leaves
		// installedPack at its default.
		var packStr = desc["installed_pack"] as string;
		if (!string.IsNullOrEmpty(packStr))
		{
			try
			{
				ch.installedPack = (IgDatabase.AmmunitionPack)Enum.Parse(typeof(IgDatabase.AmmunitionPack), packStr, true);
			}
			catch (Exception) {}
		}

		// A non-positive condition is raised to 1.
		if( ch.condition <= 0 ) ch.condition = 1;

		return	ch;
	}

	public IgChallengeCode	CreateCode()
	{
		// Creates a new instance through the public parameterless constructor on every call.
		var	s = Activator.CreateInstance( type ) as IgChallengeCode;
		if( s == null )
            throw new IgChallengeException( type.ToString() );

		return	s;
	}

	public bool IsAvailable()
	{
		try
		{
			if (!IgSingletonClassic<IgPlayerProfile>.i.IsAmmunitionPackInstalled(installedPack))
			{
				return false;
			}

			// Requires the pack to be installed, the code's group check to pass, and the optional
			// predicate to be null or true; type errors above report unavailable.
			return CreateCode().isAvailable(group) && (permanentAvailable == null || permanentAvailable());
		}
		catch( IgChallengeException )
		{
			return	false;
		}
	}

	//
	//		Properties
	//

	public string
	id
	{
		get { return _id; }
		private set { _id = value; }
	}

	public int
	score
	{
		get;
		private set;
	}

	public bool
	typicallity
	{
		get;
		private set;
	}

	public int
	condition
	{
		get;
		private set;
	}

	public int
	group
	{
		get;
		private set;
	}

	//
	//		Private data
	//

	Type						type;
	private string _id;
	public IgDatabase.AmmunitionPack installedPack;
	[DoNotSerialize]
	public Func<bool> permanentAvailable;
}

[SaveGameSerialize]
public abstract class IgChallengeCode
{
	//
	//		c-tor
	//
	protected IgChallengeCode() {}

	/// <summary>
	/// Extreme int values that handlers return instead of a count, as OnGameEvent returns Fail on
	/// defeat.
	/// </summary>
	public static readonly int	Fail	= int.MaxValue;
	public static readonly int	Reset	= int.MinValue;

	public virtual bool	isAvailable( int group ) { return true; }
}

public class IgChallengeUntilMissionComplete : IgChallengeCode
{
	//
	//		c-tor
	//

	public IgChallengeUntilMissionComplete() {}

	//
	//		Event handlers
	//

	public int OnGameEvent( IgGameEvent.MissionEnd evnt )
	{
		return	evnt.victory ? 1 : Fail;
	}
}

public class IgChallengeException : Exception
{
	public IgChallengeException( string type ) : base( type )
	{
	}
}
