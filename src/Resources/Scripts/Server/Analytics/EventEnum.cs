/// <summary>
/// Analytics events; a value's name is the event name sent to the game's server.
/// </summary>
public enum EventEnum
{
    ad_shown,
    app_version_updated,
    bookmark_used,
    dialog_result,
    error,
    essence_bought,
    eye_used,
    first_purchase_bonus,
    force_update_userinfo,
    game_session,
    hack_detected,
    load_last_fork,
    promo_code_activated,
    purchase_error,
    quest_bought,
    quest_error,
    quest_passed,
    quest_rated,
    quest_started,
    rate_us,
    scenario_bought,
    shop_item_bought,
    start_quest_answer,
    start_quest_repeat,
    start_quest_userinfo,
    successful_end_found,
    user_error_report,
    wrong_resp_code
}
