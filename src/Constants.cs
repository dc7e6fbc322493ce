using UnityEngine;

/**
 * Class that holds all Static information about the game
 * 
 **/
public class Constants : MonoBehaviour
{

	/** Minimum amount of armies to be able to perform operations in a territory **/
	public static int MINIMUM_ARMIES = 1;

	/** attack mode, in this mode players can attack**/
	public static string ATTACK_MODE = "attack";

	/** placement mode, in this mode players can place armies **/
	public static string PLACEMENT_MODE = "placement";

	/** reinforcement mode, in this mode players can fortify **/
	public static string REINFORCEMENT_MODE = "reinforce";

	/** pre game stage **/
	public static string PRE_GAME_MODE = "pre_game";

	/** post game stage **/
	public static string POST_GAME_MODE = "post_game";

	/** awaiting remote player stage **/
	public static string AWAITING_REMOTE_PLAYER_MODE = "awaiting_remote";

	/** onTurnComplete message **/
	public static string ON_TURN_COMPLETE = "onTurnComplete";

	/** onFullTurnComplete message **/
	public static string ON_FULL_TURN_COMPLETE = "onFullTurnComplete";

	/** default Layer **/
	public static string DEFAULT_LAYER = "Default";
    
	/** Ignore Raycast Layer value **/
	public static string IGNORE_RAYCAST_LAYER = "Ignore Raycast";

	/** Bonus divisor factor, (Number_of_territories)/(BONUS_DIVISIOR) = extra_number_of_armies_earned **/
	public static int BONUS_DIVISOR = 3; 

	/** time between player touches and pointer touches **/
	public static float TOUCH_COOLDOWN_TIME = 0.8f;

	/** number of touches on the display **/
	public static int ONE_TOUCH = 1;
	public static int TWO_TOUCHES = 2;
	
	/** the max distance between two quaternions (after they normalized) to consider the quaternions equal **/
	public static float QUATERNION_EQUALITY_THRESHOLD = 0.5f;
	
	public static int INFANTRY_CARD_TYPE = 0;
	public static int CAVALRY_CARD_TYPE = 1;
	public static int ARTILLERY_CARD_TYPE = 2;
	
	/** Whether card trade-ins are progressive **/
	public static bool IS_PROGRESSIVE_CARD_TRADE_IN;
	/** power card item ids (also their PlayerAction types), the card trade action, the consume-item cloud function, the smallest scale of a growing object **/
	public const string IN_GAME_CURRENCY_UNDO_POWERUP = "undo_card";
	public const string IN_GAME_CURRENCY_REINFORCE_POWERUP = "reinforce_card";
	public const string IN_GAME_CURRENCY_NUCLEAR_POWERUP = "nuke_card";
	public static string ACTION_TRADE_CARDS = "tradeCards";
	public static string RELAY_CLOUD_CODE_COMMAND_CONSUME_ITEM = "consumeItem";
	public static float MINIMUM_SCALE = 0.01f;
}
