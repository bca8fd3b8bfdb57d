/*
 * Defines four match phases as an integer-backed enum, running from waiting at 0 through Ending at
 * 3.
 */
using System.Collections;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;
namespace Com.Norvotec.BioRunner
{
    public enum GameState { waiting = 0, Starting = 1, Playing = 2, Ending = 3 }
}
