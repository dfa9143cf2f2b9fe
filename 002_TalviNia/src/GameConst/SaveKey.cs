/*
 * Save key strings; each value equals its constant's name, for example PLAYER_EXP is "PLAYER_EXP".
 */
using UnityEngine;

namespace GameConst
{
    public static class SaveKey
    {
        public const string PLAYER_CHARACTER_ID = "PLAYER_CHARACTER_ID";

        public const string PLAYER_LEVEL = "PLAYER_LEVEL";
        public const string PLAYER_EXP = "PLAYER_EXP";

        public const string PLAYER_EQUIPMENT = "PLAYER_EQUIPMENT";
    }
}
