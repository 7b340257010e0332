/*
 * Builds a per-player gem table from a text asset of "player,gems" lines and answers lookups from
 * it. LoadData parses the asset once and sums the amounts for each trimmed player ID. RestoredGems
 * reads that table only after loading; before that, and for unknown or empty IDs, it returns 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class GemsForPayingUsersAfterReset {

    /// <summary>
    /// Set only when a LoadData run finishes parsing, after which further LoadData calls are
    /// ignored; an early return on a null asset leaves it false, so a later call can still load.
    /// </summary>
    bool    _isInitialized;

    public GemsForPayingUsersAfterReset()
    {
        _isInitialized = false;
    }


    char _lineSeparator  = '\n'; // It defines line seperate character
    char _fieldSeperator = ','; // It defines field seperate chracter
    private Dictionary<string, int> _gemsByPlayerID = new Dictionary<string, int>();

    public void LoadData( TextAsset textAsset )
    {
        if( _isInitialized )
        {
            return;
        }

        if( textAsset == null )
        {
            return;
        }

        if( textAsset.text == null )
        {
            return;
        }

        string[] lines = textAsset.text.Split( new char[]{_lineSeparator} );
        if( lines == null )
        {
            return;
        }

        foreach ( var line in lines  )
        {
            string[] fields = line.Split( new char[]{_fieldSeperator} );
            // Blank lines, and lines with no comma or more than one, are skipped.
            if( fields.Length == 2 )
            {
                string playerId = fields[0];
                string gems =     fields[1];
                if( string.IsNullOrEmpty( playerId ) == false && string.IsNullOrEmpty( gems ) == false )
                {
                    playerId = playerId.TrimStart( new char[]{' '} ).TrimEnd( new char[]{' '} );
                    gems =     gems.TrimStart    ( new char[]{' '} ).TrimEnd   ( new char[]{' '} );

                    int val;
                    // Repeated IDs add up: "a,5" and "a, 3" store 8 under "a". A gems field that
                    // doesn't parse as an int drops the line.
                    if( int.TryParse( gems, out val ) )
                    {
                        int current;
                        if( _gemsByPlayerID.TryGetValue( playerId,out current ) )
                        {
                            _gemsByPlayerID[playerId] = current + val;
                        }
                        else
                        {
                            _gemsByPlayerID.Add( playerId, val );
                        }
                    }
                }
            }
        }

        _isInitialized = true;
    }

    public int RestoredGems( string playerID )
    {
        if( string.IsNullOrEmpty( playerID ) )
        {
            return 0;
        }

        if( _isInitialized == false )
        {
            return 0;
        }

        int res;
        if( _gemsByPlayerID.TryGetValue( playerID, out res ) == false )
        {
            return 0;
        }

        return res;
    }
}
