/*
 * Loads six assets from Unity's Resources folder by fixed path and keeps each in a static field,
 * so repeated reads return the same loaded object instead of loading again. Each property checks
 * its field with Unity's object truth test, so a field that is null or refers to a destroyed
 * object reads as false and triggers a fresh load. The nested Instantiate class makes a new copy
 * of each asset through the matching property, so a copy can be requested before any property has
 * been read. Clear only drops the cached references; the next read loads again.
 */
using UnityEngine;

namespace ResourceCash
{
	public static class Cash
	{
		/// <summary>
		/// Cache fields backing the properties below; each stays null until its property is first
		/// read, and again after Clear.
		/// </summary>
		private static TOGameValues Trioo_Shared__values_prefab_TOGameValues_i;
		private static TOBall Trioo_Game_Prefabs__ball_prefab_TOBall_i;
		private static TOGameBackground Trioo_Game_Prefabs__background_prefab_TOGameBackground_i;
		private static TOPowerupData Trioo_Shared__powerup_types_prefab_TOPowerupData_i;
		private static TOBoard Trioo_Game_Prefabs__board_prefab_TOBoard_i;
		private static TOStaticBoard Trioo_Game_Prefabs__static_board_prefab_TOStaticBoard_i;
		
		public static TOGameValues Trioo_Shared__values_prefab_TOGameValues
		{
			get
			{
				// If Resources.Load finds no asset of the requested type it returns null, so the
				// field stays null and every later read retries the load.
				if( !Trioo_Shared__values_prefab_TOGameValues_i )
				{
					Trioo_Shared__values_prefab_TOGameValues_i = (TOGameValues)Resources.Load( "Trioo/Shared/values", typeof(TOGameValues) );
				}
				return Trioo_Shared__values_prefab_TOGameValues_i;
			}
		}
		
		public static TOBall Trioo_Game_Prefabs__ball_prefab_TOBall
		{
			get
			{
				if( !Trioo_Game_Prefabs__ball_prefab_TOBall_i )
				{
					Trioo_Game_Prefabs__ball_prefab_TOBall_i = (TOBall)Resources.Load( "Trioo/Game/Prefabs/ball", typeof(TOBall) );
				}
				return Trioo_Game_Prefabs__ball_prefab_TOBall_i;
			}
		}
		
		public static TOGameBackground Trioo_Game_Prefabs__background_prefab_TOGameBackground
		{
			get
			{
				if( !Trioo_Game_Prefabs__background_prefab_TOGameBackground_i )
				{
					Trioo_Game_Prefabs__background_prefab_TOGameBackground_i = (TOGameBackground)Resources.Load( "Trioo/Game/Prefabs/background", typeof(TOGameBackground) );
				}
				return Trioo_Game_Prefabs__background_prefab_TOGameBackground_i;
			}
		}
		
		public static TOPowerupData Trioo_Shared__powerup_types_prefab_TOPowerupData
		{
			get
			{
				if( !Trioo_Shared__powerup_types_prefab_TOPowerupData_i )
				{
					// Resources paths are relative to a Resources folder and carry no file
					// extension; the space is part of the asset name.
					Trioo_Shared__powerup_types_prefab_TOPowerupData_i = (TOPowerupData)Resources.Load( "Trioo/Shared/powerup types", typeof(TOPowerupData) );
				}
				return Trioo_Shared__powerup_types_prefab_TOPowerupData_i;
			}
		}
		
		public static TOBoard Trioo_Game_Prefabs__board_prefab_TOBoard
		{
			get
			{
				if( !Trioo_Game_Prefabs__board_prefab_TOBoard_i )
				{
					Trioo_Game_Prefabs__board_prefab_TOBoard_i = (TOBoard)Resources.Load( "Trioo/Game/Prefabs/board", typeof(TOBoard) );
				}
				return Trioo_Game_Prefabs__board_prefab_TOBoard_i;
			}
		}
		
		public static TOStaticBoard Trioo_Game_Prefabs__static_board_prefab_TOStaticBoard
		{
			get
			{
				if( !Trioo_Game_Prefabs__static_board_prefab_TOStaticBoard_i )
				{
					Trioo_Game_Prefabs__static_board_prefab_TOStaticBoard_i = (TOStaticBoard)Resources.Load( "Trioo/Game/Prefabs/static board", typeof(TOStaticBoard) );
				}
				return Trioo_Game_Prefabs__static_board_prefab_TOStaticBoard_i;
			}
		}
		
		/// <summary>
		/// Nulls the references so the next property read reloads them; nothing here calls
		/// Resources.UnloadAsset.
		/// </summary>
		public static void Clear()
		{
			Trioo_Shared__values_prefab_TOGameValues_i = null;
			Trioo_Game_Prefabs__ball_prefab_TOBall_i = null;
			Trioo_Game_Prefabs__background_prefab_TOGameBackground_i = null;
			Trioo_Shared__powerup_types_prefab_TOPowerupData_i = null;
			Trioo_Game_Prefabs__board_prefab_TOBoard_i = null;
			Trioo_Game_Prefabs__static_board_prefab_TOStaticBoard_i = null;
		}
		
		/// <summary>
		/// Factory methods that clone the cached assets; each clone is a separate object, while the
		/// cached asset itself is left untouched.
		/// </summary>
		public static class Instantiate
		{
			public static TOGameValues Trioo_Shared__values_prefab_TOGameValues()
			{
				// If the asset could not be loaded, the property returns null and
				// Object.Instantiate throws instead of returning null.
				return (TOGameValues)Object.Instantiate( Cash.Trioo_Shared__values_prefab_TOGameValues );
			}
			
			public static TOBall Trioo_Game_Prefabs__ball_prefab_TOBall()
			{
				return (TOBall)Object.Instantiate( Cash.Trioo_Game_Prefabs__ball_prefab_TOBall );
			}
			
			public static TOGameBackground Trioo_Game_Prefabs__background_prefab_TOGameBackground()
			{
				return (TOGameBackground)Object.Instantiate( Cash.Trioo_Game_Prefabs__background_prefab_TOGameBackground );
			}
			
			public static TOPowerupData Trioo_Shared__powerup_types_prefab_TOPowerupData()
			{
				return (TOPowerupData)Object.Instantiate( Cash.Trioo_Shared__powerup_types_prefab_TOPowerupData );
			}
			
			public static TOBoard Trioo_Game_Prefabs__board_prefab_TOBoard()
			{
				return (TOBoard)Object.Instantiate( Cash.Trioo_Game_Prefabs__board_prefab_TOBoard );
			}
			
			public static TOStaticBoard Trioo_Game_Prefabs__static_board_prefab_TOStaticBoard()
			{
				return (TOStaticBoard)Object.Instantiate( Cash.Trioo_Game_Prefabs__static_board_prefab_TOStaticBoard );
			}
			
		}
	}
}
