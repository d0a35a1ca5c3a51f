/*
 * Maps readable C# names to one-character strings whose single UTF-16 code unit is a Private Use
 * Area codepoint, so an icon appears when the string is drawn as text in the lucide.ttf font.
 * Every member is a public const string, so the compiler copies each value into the assemblies
 * that reference it; a changed codepoint reaches those callers only after they are rebuilt. Many
 * names hold the same codepoint as another name. Equal string literals are interned, so such names
 * are the same string at run time, and a lookup from a glyph string back to a name cannot tell
 * which of them a caller used. Renaming or removing a member breaks every caller that spells that
 * name, even when another name with the same value remains.
 */
namespace VelveVik.AvaloniaUI.Theming;

/// <summary>
/// Lucide icon glyph codepoints for use with the lucide.ttf font family.
/// </summary>
public static class LucideIcons
{
    public const string a_arrow_down = "\uE585";
    public const string a_arrow_up = "\uE586";
    public const string a_large_small = "\uE587";
    public const string accessibility = "\uE297";
    public const string activity = "\uE038";
    public const string activity_square = "\uE4B4";
    public const string ad = "\uE700";
    public const string air_vent = "\uE34D";
    public const string airplay = "\uE039";
    public const string alarm_check = "\uE1EC";
    public const string alarm_clock = "\uE03A";
    public const string alarm_clock_check = "\uE1EC";
    public const string alarm_clock_minus = "\uE1ED";
    public const string alarm_clock_off = "\uE23B";
    public const string alarm_clock_plus = "\uE1EE";
    /// <summary>
    /// Same codepoint as alarm_clock_minus, so the two names are interchangeable at every call
    /// site.
    /// </summary>
    public const string alarm_minus = "\uE1ED";
    public const string alarm_plus = "\uE1EE";
    public const string alarm_smoke = "\uE57B";
    public const string album = "\uE03B";
    public const string alert_circle = "\uE077";
    public const string alert_octagon = "\uE127";
    public const string alert_triangle = "\uE193";
    public const string align_center = "\uE182";
    public const string align_center_horizontal = "\uE26C";
    public const string align_center_vertical = "\uE26D";
    public const string align_end_horizontal = "\uE26E";
    public const string align_end_vertical = "\uE26F";
    public const string align_horizontal_distribute_center = "\uE03C";
    public const string align_horizontal_distribute_end = "\uE03D";
    public const string align_horizontal_distribute_start = "\uE03E";
    public const string align_horizontal_justify_center = "\uE272";
    public const string align_horizontal_justify_end = "\uE273";
    public const string align_horizontal_justify_start = "\uE274";
    public const string align_horizontal_space_around = "\uE275";
    public const string align_horizontal_space_between = "\uE276";
    public const string align_justify = "\uE184";
    public const string align_left = "\uE185";
    public const string align_right = "\uE183";
    public const string align_start_horizontal = "\uE270";
    public const string align_start_vertical = "\uE271";
    public const string align_vertical_distribute_center = "\uE27E";
    public const string align_vertical_distribute_end = "\uE27F";
    public const string align_vertical_distribute_start = "\uE280";
    public const string align_vertical_justify_center = "\uE277";
    public const string align_vertical_justify_end = "\uE278";
    public const string align_vertical_justify_start = "\uE279";
    public const string align_vertical_space_around = "\uE27A";
    public const string align_vertical_space_between = "\uE27B";
    public const string ambulance = "\uE5BB";
    public const string ampersand = "\uE49C";
    public const string ampersands = "\uE49D";
    public const string amphora = "\uE61B";
    public const string anchor = "\uE03F";
    public const string angry = "\uE2FC";
    public const string annoyed = "\uE2FD";
    public const string antenna = "\uE4E2";
    public const string anvil = "\uE580";
    public const string aperture = "\uE040";
    public const string app_window = "\uE426";
    public const string app_window_mac = "\uE5D2";
    public const string apple = "\uE34E";
    public const string archive = "\uE041";
    public const string archive_restore = "\uE2CD";
    public const string archive_x = "\uE50C";
    public const string area_chart = "\uE4D3";
    public const string armchair = "\uE2C0";
    public const string arrow_big_down = "\uE1E1";
    public const string arrow_big_down_dash = "\uE41D";
    public const string arrow_big_left = "\uE1E2";
    public const string arrow_big_left_dash = "\uE41E";
    public const string arrow_big_right = "\uE1E3";
    public const string arrow_big_right_dash = "\uE41F";
    public const string arrow_big_up = "\uE1E4";
    public const string arrow_big_up_dash = "\uE420";
    public const string arrow_down = "\uE042";
    public const string arrow_down_0_1 = "\uE413";
    public const string arrow_down_01 = "\uE413";
    public const string arrow_down_1_0 = "\uE414";
    public const string arrow_down_10 = "\uE414";
    public const string arrow_down_a_z = "\uE415";
    public const string arrow_down_az = "\uE415";
    public const string arrow_down_circle = "\uE078";
    public const string arrow_down_from_line = "\uE454";
    public const string arrow_down_left = "\uE043";
    public const string arrow_down_left_from_circle = "\uE3F7";
    public const string arrow_down_left_from_square = "\uE5A1";
    public const string arrow_down_left_square = "\uE4B5";
    public const string arrow_down_narrow_wide = "\uE044";
    public const string arrow_down_right = "\uE045";
    public const string arrow_down_right_from_circle = "\uE3F8";
    public const string arrow_down_right_from_square = "\uE5A2";
    public const string arrow_down_right_square = "\uE4B6";
    public const string arrow_down_square = "\uE427";
    public const string arrow_down_to_dot = "\uE44D";
    public const string arrow_down_to_line = "\uE455";
    public const string arrow_down_up = "\uE046";
    public const string arrow_down_wide_narrow = "\uE047";
    public const string arrow_down_z_a = "\uE416";
    /// <summary>
    /// Same value as arrow_down_z_a, so sorting icons that use either name look identical.
    /// </summary>
    public const string arrow_down_za = "\uE416";
    public const string arrow_left = "\uE048";
    public const string arrow_left_circle = "\uE079";
    public const string arrow_left_from_line = "\uE456";
    public const string arrow_left_right = "\uE24A";
    public const string arrow_left_square = "\uE428";
    public const string arrow_left_to_line = "\uE457";
    public const string arrow_right = "\uE049";
    public const string arrow_right_circle = "\uE07A";
    public const string arrow_right_from_line = "\uE458";
    public const string arrow_right_left = "\uE417";
    public const string arrow_right_square = "\uE429";
    public const string arrow_right_to_line = "\uE459";
    public const string arrow_up = "\uE04A";
    public const string arrow_up_0_1 = "\uE418";
    public const string arrow_up_01 = "\uE418";
    public const string arrow_up_1_0 = "\uE419";
    /// <summary>
    /// Same codepoint as arrow_up_1_0.
    /// </summary>
    public const string arrow_up_10 = "\uE419";
    public const string arrow_up_a_z = "\uE41A";
    public const string arrow_up_az = "\uE41A";
    public const string arrow_up_circle = "\uE07B";
    public const string arrow_up_down = "\uE37D";
    public const string arrow_up_from_dot = "\uE44E";
    public const string arrow_up_from_line = "\uE45A";
    public const string arrow_up_left = "\uE04B";
    public const string arrow_up_left_from_circle = "\uE3F9";
    public const string arrow_up_left_from_square = "\uE5A3";
    public const string arrow_up_left_square = "\uE4B7";
    public const string arrow_up_narrow_wide = "\uE04C";
    public const string arrow_up_right = "\uE04D";
    public const string arrow_up_right_from_circle = "\uE3FA";
    public const string arrow_up_right_from_square = "\uE5A4";
    public const string arrow_up_right_square = "\uE4B8";
    public const string arrow_up_square = "\uE42A";
    public const string arrow_up_to_line = "\uE45B";
    public const string arrow_up_wide_narrow = "\uE41B";
    public const string arrow_up_z_a = "\uE41C";
    /// <summary>
    /// Same glyph as arrow_up_z_a; changing one without the other would make the two spellings
    /// diverge.
    /// </summary>
    public const string arrow_up_za = "\uE41C";
    public const string arrows_up_from_line = "\uE4D4";
    public const string asterisk = "\uE1EF";
    public const string asterisk_square = "\uE168";
    public const string astroid = "\uE6F0";
    public const string at_sign = "\uE04E";
    public const string atom = "\uE3D7";
    public const string audio_lines = "\uE55A";
    public const string audio_waveform = "\uE55B";
    public const string award = "\uE04F";
    public const string axe = "\uE050";
    public const string axis_3_d = "\uE2FE";
    public const string axis_3d = "\uE2FE";
    public const string baby = "\uE2CE";
    public const string backpack = "\uE2C8";
    public const string badge = "\uE474";
    public const string badge_alert = "\uE475";
    public const string badge_cent = "\uE50F";
    public const string badge_check = "\uE241";
    public const string badge_dollar_sign = "\uE476";
    public const string badge_euro = "\uE510";
    public const string badge_help = "\uE47B";
    public const string badge_indian_rupee = "\uE511";
    public const string badge_info = "\uE477";
    public const string badge_japanese_yen = "\uE512";
    public const string badge_minus = "\uE478";
    public const string badge_percent = "\uE479";
    public const string badge_plus = "\uE47A";
    public const string badge_pound_sterling = "\uE513";
    public const string badge_question_mark = "\uE47B";
    public const string badge_russian_ruble = "\uE514";
    public const string badge_swiss_franc = "\uE515";
    public const string badge_turkish_lira = "\uE67E";
    public const string badge_x = "\uE47C";
    public const string baggage_claim = "\uE2C9";
    public const string balloon = "\uE6AF";
    public const string ban = "\uE051";
    public const string banana = "\uE34F";
    public const string bandage = "\uE61D";
    public const string banknote = "\uE052";
    public const string banknote_arrow_down = "\uE64C";
    public const string banknote_arrow_up = "\uE64D";
    public const string banknote_check = "\uE70C";
    public const string banknote_x = "\uE64E";
    public const string bar_chart = "\uE06A";
    public const string bar_chart_2 = "\uE068";
    public const string bar_chart_3 = "\uE2A3";
    public const string bar_chart_4 = "\uE2A4";
    public const string bar_chart_big = "\uE4A9";
    public const string bar_chart_horizontal = "\uE2A2";
    public const string bar_chart_horizontal_big = "\uE4A7";
    public const string barcode = "\uE533";
    public const string barrel = "\uE675";
    public const string baseline = "\uE285";
    public const string bath = "\uE2AB";
    public const string battery = "\uE053";
    public const string battery_charging = "\uE054";
    public const string battery_full = "\uE055";
    public const string battery_low = "\uE056";
    public const string battery_medium = "\uE057";
    public const string battery_plus = "\uE63E";
    public const string battery_warning = "\uE3AC";
    public const string beaker = "\uE058";
    public const string bean = "\uE38F";
    public const string bean_off = "\uE390";
    public const string bed = "\uE2C1";
    public const string bed_double = "\uE2C2";
    public const string bed_single = "\uE2C3";
    public const string beef = "\uE3A5";
    public const string beef_off = "\uE6DC";
    public const string beer = "\uE2CF";
    public const string beer_off = "\uE5D9";
    public const string bell = "\uE059";
    public const string bell_check = "\uE6EF";
    public const string bell_dot = "\uE42B";
    public const string bell_electric = "\uE57C";
    public const string bell_minus = "\uE1F0";
    public const string bell_off = "\uE05A";
    public const string bell_plus = "\uE1F1";
    public const string bell_ring = "\uE224";
    public const string between_horizonal_end = "\uE591";
    public const string between_horizonal_start = "\uE592";
    public const string between_horizontal_end = "\uE591";
    public const string between_horizontal_start = "\uE592";
    public const string between_vertical_end = "\uE593";
    public const string between_vertical_start = "\uE594";
    public const string biceps_flexed = "\uE5EB";
    public const string bike = "\uE1D2";
    public const string binary = "\uE1F2";
    public const string binoculars = "\uE621";
    public const string biohazard = "\uE441";
    public const string bird = "\uE3C5";
    public const string birdhouse = "\uE69A";
    public const string bitcoin = "\uE05B";
    public const string blend = "\uE59C";
    public const string blender = "\uE6F4";
    public const string blinds = "\uE3C0";
    public const string blocks = "\uE4FA";
    public const string bluetooth = "\uE05C";
    public const string bluetooth_connected = "\uE1B8";
    public const string bluetooth_off = "\uE1B9";
    public const string bluetooth_searching = "\uE1BA";
    public const string bold = "\uE05D";
    public const string bolt = "\uE58C";
    public const string bomb = "\uE2FF";
    public const string bone = "\uE358";
    public const string bone_fracture = "\uE715";
    public const string book = "\uE05E";
    public const string book_a = "\uE544";
    public const string book_alert = "\uE672";
    public const string book_audio = "\uE545";
    public const string book_check = "\uE546";
    public const string book_copy = "\uE3EC";
    public const string book_dashed = "\uE3ED";
    public const string book_down = "\uE3EE";
    public const string book_headphones = "\uE547";
    public const string book_heart = "\uE548";
    public const string book_image = "\uE549";
    public const string book_key = "\uE3EF";
    public const string book_lock = "\uE3F0";
    public const string book_marked = "\uE3F1";
    public const string book_minus = "\uE3F2";
    public const string book_open = "\uE05F";
    public const string book_open_check = "\uE381";
    public const string book_open_text = "\uE54A";
    public const string book_plus = "\uE3F3";
    public const string book_search = "\uE6AB";
    /// <summary>
    /// Same value as book_dashed, so book_template and book_dashed are interchangeable.
    /// </summary>
    public const string book_template = "\uE3ED";
    public const string book_text = "\uE54B";
    public const string book_type = "\uE54C";
    public const string book_up = "\uE3F4";
    public const string book_up_2 = "\uE4A6";
    public const string book_user = "\uE54D";
    public const string book_x = "\uE3F5";
    public const string bookmark = "\uE060";
    public const string bookmark_check = "\uE51F";
    public const string bookmark_minus = "\uE23C";
    public const string bookmark_off = "\uE6DF";
    public const string bookmark_plus = "\uE23D";
    public const string bookmark_x = "\uE520";
    public const string boom_box = "\uE4EE";
    public const string bot = "\uE1BB";
    public const string bot_message_square = "\uE5CE";
    public const string bot_off = "\uE5E0";
    public const string bottle_wine = "\uE67B";
    public const string bow_arrow = "\uE65E";
    public const string box = "\uE061";
    public const string box_select = "\uE1CB";
    public const string boxes = "\uE2D0";
    public const string braces = "\uE36A";
    public const string brackets = "\uE443";
    public const string brain = "\uE3C6";
    public const string brain_circuit = "\uE3C7";
    public const string brain_cog = "\uE3C8";
    public const string brick_wall = "\uE581";
    public const string brick_wall_fire = "\uE653";
    public const string brick_wall_shield = "\uE690";
    public const string briefcase = "\uE062";
    public const string briefcase_business = "\uE5D5";
    public const string briefcase_conveyor_belt = "\uE62B";
    public const string briefcase_medical = "\uE5D6";
    public const string bring_to_front = "\uE4EF";
    public const string broccoli = "\uE6F5";
    public const string brush = "\uE1D3";
    public const string brush_cleaning = "\uE666";
    public const string bubbles = "\uE654";
    public const string bug = "\uE20C";
    public const string bug_off = "\uE50D";
    public const string bug_play = "\uE50E";
    public const string building = "\uE1CC";
    public const string building_2 = "\uE290";
    public const string bus = "\uE1D4";
    public const string bus_front = "\uE4FB";
    public const string cable = "\uE4E3";
    public const string cable_car = "\uE4FC";
    public const string cake = "\uE344";
    public const string cake_slice = "\uE4B9";
    public const string calculator = "\uE1BC";
    public const string calendar = "\uE063";
    public const string calendar_1 = "\uE630";
    public const string calendar_arrow_down = "\uE5FE";
    public const string calendar_arrow_up = "\uE5FF";
    public const string calendar_check = "\uE2B7";
    public const string calendar_check_2 = "\uE2B8";
    public const string calendar_clock = "\uE304";
    public const string calendar_cog = "\uE5ED";
    public const string calendar_days = "\uE2B9";
    public const string calendar_fold = "\uE5B4";
    public const string calendar_heart = "\uE305";
    public const string calendar_minus = "\uE2BA";
    public const string calendar_minus_2 = "\uE5B5";
    public const string calendar_off = "\uE2BB";
    public const string calendar_plus = "\uE2BC";
    public const string calendar_plus_2 = "\uE5B6";
    public const string calendar_range = "\uE2BD";
    public const string calendar_search = "\uE306";
    public const string calendar_sync = "\uE636";
    public const string calendar_x = "\uE2BE";
    public const string calendar_x_2 = "\uE2BF";
    public const string calendars = "\uE6A7";
    public const string camera = "\uE064";
    public const string camera_off = "\uE065";
    public const string candlestick_chart = "\uE4A8";
    public const string candy = "\uE391";
    public const string candy_cane = "\uE4BA";
    public const string candy_off = "\uE392";
    public const string cannabis = "\uE5D4";
    public const string cannabis_off = "\uE6E0";
    public const string captions = "\uE3A4";
    public const string captions_off = "\uE5C1";
    public const string car = "\uE1D5";
    public const string car_front = "\uE4FD";
    public const string car_taxi_front = "\uE4FE";
    public const string caravan = "\uE539";
    public const string card_sim = "\uE671";
    public const string carrot = "\uE25A";
    public const string case_lower = "\uE3D8";
    public const string case_sensitive = "\uE3D9";
    public const string case_upper = "\uE3DA";
    public const string cassette_tape = "\uE4CA";
    public const string cast = "\uE066";
    public const string castle = "\uE3E0";
    public const string cat = "\uE38C";
    public const string cctv = "\uE57D";
    public const string cctv_off = "\uE6D8";
    public const string chart_area = "\uE4D3";
    public const string chart_bar = "\uE2A2";
    /// <summary>
    /// Same codepoint as bar_chart_horizontal_big.
    /// </summary>
    public const string chart_bar_big = "\uE4A7";
    public const string chart_bar_decreasing = "\uE607";
    public const string chart_bar_increasing = "\uE608";
    public const string chart_bar_stacked = "\uE609";
    public const string chart_candlestick = "\uE4A8";
    public const string chart_column = "\uE2A3";
    public const string chart_column_big = "\uE4A9";
    public const string chart_column_decreasing = "\uE067";
    public const string chart_column_increasing = "\uE2A4";
    public const string chart_column_stacked = "\uE60A";
    public const string chart_gantt = "\uE624";
    public const string chart_line = "\uE2A5";
    public const string chart_network = "\uE60B";
    public const string chart_no_axes_column = "\uE068";
    public const string chart_no_axes_column_decreasing = "\uE069";
    public const string chart_no_axes_column_increasing = "\uE06A";
    public const string chart_no_axes_combined = "\uE60C";
    public const string chart_no_axes_gantt = "\uE4C4";
    public const string chart_pie = "\uE06B";
    public const string chart_scatter = "\uE48A";
    public const string chart_spline = "\uE60D";
    public const string check = "\uE06C";
    public const string check_check = "\uE38E";
    public const string check_circle = "\uE07C";
    public const string check_circle_2 = "\uE226";
    public const string check_line = "\uE66B";
    public const string check_square = "\uE16A";
    public const string check_square_2 = "\uE559";
    public const string chef_hat = "\uE2AC";
    public const string cherry = "\uE350";
    public const string chess_bishop = "\uE6A0";
    public const string chess_king = "\uE6A1";
    public const string chess_knight = "\uE6A2";
    public const string chess_pawn = "\uE6A3";
    public const string chess_queen = "\uE6A4";
    public const string chess_rook = "\uE6A5";
    public const string chevron_down = "\uE06D";
    public const string chevron_down_circle = "\uE4DD";
    public const string chevron_down_square = "\uE3CF";
    public const string chevron_first = "\uE243";
    public const string chevron_last = "\uE244";
    public const string chevron_left = "\uE06E";
    public const string chevron_left_circle = "\uE4DE";
    public const string chevron_left_square = "\uE3D0";
    public const string chevron_right = "\uE06F";
    public const string chevron_right_circle = "\uE4DF";
    public const string chevron_right_square = "\uE3D1";
    public const string chevron_up = "\uE070";
    public const string chevron_up_circle = "\uE4E0";
    public const string chevron_up_square = "\uE3D2";
    public const string chevrons_down = "\uE071";
    public const string chevrons_down_up = "\uE228";
    public const string chevrons_left = "\uE072";
    public const string chevrons_left_right = "\uE293";
    public const string chevrons_left_right_ellipsis = "\uE61F";
    public const string chevrons_right = "\uE073";
    public const string chevrons_right_left = "\uE294";
    public const string chevrons_up = "\uE074";
    public const string chevrons_up_down = "\uE211";
    public const string chrome = "\uE075";
    public const string chromium = "\uE075";
    public const string church = "\uE3E1";
    public const string cigarette = "\uE2C6";
    public const string cigarette_off = "\uE2C7";
    public const string circle = "\uE076";
    public const string circle_alert = "\uE077";
    public const string circle_arrow_down = "\uE078";
    public const string circle_arrow_left = "\uE079";
    public const string circle_arrow_out_down_left = "\uE3F7";
    public const string circle_arrow_out_down_right = "\uE3F8";
    public const string circle_arrow_out_up_left = "\uE3F9";
    public const string circle_arrow_out_up_right = "\uE3FA";
    public const string circle_arrow_right = "\uE07A";
    public const string circle_arrow_up = "\uE07B";
    public const string circle_check = "\uE226";
    /// <summary>
    /// Same codepoint as check_circle, so check_circle shows the big check glyph rather than the
    /// one circle_check shows.
    /// </summary>
    public const string circle_check_big = "\uE07C";
    public const string circle_chevron_down = "\uE4DD";
    public const string circle_chevron_left = "\uE4DE";
    public const string circle_chevron_right = "\uE4DF";
    public const string circle_chevron_up = "\uE4E0";
    public const string circle_dashed = "\uE4B0";
    public const string circle_divide = "\uE07D";
    public const string circle_dollar_sign = "\uE47D";
    public const string circle_dot = "\uE345";
    public const string circle_dot_dashed = "\uE4B1";
    public const string circle_ellipsis = "\uE346";
    public const string circle_equal = "\uE400";
    public const string circle_fading_arrow_up = "\uE618";
    public const string circle_fading_plus = "\uE5BC";
    public const string circle_gauge = "\uE4E1";
    public const string circle_help = "\uE082";
    public const string circle_minus = "\uE07E";
    public const string circle_off = "\uE401";
    public const string circle_parking = "\uE3C9";
    public const string circle_parking_off = "\uE3CA";
    public const string circle_pause = "\uE07F";
    public const string circle_percent = "\uE51A";
    public const string circle_pile = "\uE6E1";
    public const string circle_play = "\uE080";
    public const string circle_plus = "\uE081";
    public const string circle_pound_sterling = "\uE66D";
    public const string circle_power = "\uE550";
    public const string circle_question_mark = "\uE082";
    public const string circle_slash = "\uE402";
    public const string circle_slash_2 = "\uE213";
    public const string circle_slashed = "\uE213";
    public const string circle_small = "\uE640";
    public const string circle_star = "\uE68D";
    public const string circle_stop = "\uE083";
    public const string circle_user = "\uE461";
    public const string circle_user_round = "\uE462";
    public const string circle_x = "\uE084";
    public const string circuit_board = "\uE403";
    public const string citrus = "\uE375";
    public const string clapperboard = "\uE29B";
    public const string clipboard = "\uE085";
    public const string clipboard_check = "\uE219";
    public const string clipboard_clock = "\uE688";
    public const string clipboard_copy = "\uE225";
    public const string clipboard_edit = "\uE307";
    public const string clipboard_list = "\uE086";
    public const string clipboard_minus = "\uE5BE";
    public const string clipboard_paste = "\uE3E8";
    public const string clipboard_pen = "\uE307";
    public const string clipboard_pen_line = "\uE308";
    public const string clipboard_plus = "\uE5BF";
    public const string clipboard_signature = "\uE308";
    public const string clipboard_type = "\uE309";
    public const string clipboard_x = "\uE222";
    public const string clock = "\uE087";
    public const string clock_1 = "\uE24B";
    public const string clock_10 = "\uE24C";
    public const string clock_11 = "\uE24D";
    public const string clock_12 = "\uE24E";
    public const string clock_2 = "\uE24F";
    public const string clock_3 = "\uE250";
    public const string clock_4 = "\uE251";
    public const string clock_5 = "\uE252";
    public const string clock_6 = "\uE253";
    public const string clock_7 = "\uE254";
    public const string clock_8 = "\uE255";
    public const string clock_9 = "\uE256";
    public const string clock_alert = "\uE62A";
    public const string clock_arrow_down = "\uE600";
    public const string clock_arrow_left = "\uE70D";
    public const string clock_arrow_right = "\uE70E";
    public const string clock_arrow_up = "\uE601";
    public const string clock_check = "\uE69E";
    public const string clock_fading = "\uE64A";
    public const string clock_plus = "\uE667";
    public const string closed_caption = "\uE68A";
    public const string cloud = "\uE088";
    public const string cloud_alert = "\uE633";
    public const string cloud_backup = "\uE6E2";
    public const string cloud_check = "\uE66E";
    public const string cloud_cog = "\uE30A";
    public const string cloud_download = "\uE089";
    public const string cloud_drizzle = "\uE08A";
    public const string cloud_fog = "\uE214";
    public const string cloud_hail = "\uE08B";
    public const string cloud_lightning = "\uE08C";
    public const string cloud_moon = "\uE215";
    public const string cloud_moon_rain = "\uE2FA";
    public const string cloud_off = "\uE08D";
    public const string cloud_rain = "\uE08E";
    public const string cloud_rain_wind = "\uE08F";
    public const string cloud_snow = "\uE090";
    public const string cloud_sun = "\uE216";
    public const string cloud_sun_rain = "\uE2FB";
    public const string cloud_sync = "\uE6E3";
    public const string cloud_upload = "\uE091";
    public const string cloudy = "\uE217";
    public const string clover = "\uE092";
    public const string club = "\uE496";
    public const string code = "\uE093";
    public const string code_2 = "\uE206";
    public const string code_square = "\uE16B";
    public const string code_xml = "\uE206";
    public const string codepen = "\uE094";
    public const string codesandbox = "\uE095";
    public const string coffee = "\uE096";
    public const string cog = "\uE30B";
    public const string coins = "\uE097";
    public const string columns = "\uE098";
    public const string columns_2 = "\uE098";
    public const string columns_3 = "\uE099";
    public const string columns_3_cog = "\uE661";
    public const string columns_4 = "\uE589";
    public const string columns_settings = "\uE661";
    public const string combine = "\uE44C";
    public const string command = "\uE09A";
    public const string compass = "\uE09B";
    public const string component = "\uE2AD";
    public const string computer = "\uE4E4";
    public const string concierge_bell = "\uE378";
    public const string cone = "\uE523";
    public const string construction = "\uE3B4";
    public const string contact = "\uE09C";
    public const string contact_2 = "\uE463";
    public const string contact_round = "\uE463";
    public const string container = "\uE4D5";
    public const string contrast = "\uE09D";
    public const string cookie = "\uE26B";
    public const string cooking_pot = "\uE584";
    public const string copy = "\uE09E";
    public const string copy_check = "\uE3FB";
    public const string copy_minus = "\uE3FC";
    public const string copy_plus = "\uE3FD";
    public const string copy_slash = "\uE3FE";
    public const string copy_x = "\uE3FF";
    public const string copyleft = "\uE09F";
    public const string copyright = "\uE0A0";
    public const string corner_down_left = "\uE0A1";
    public const string corner_down_right = "\uE0A2";
    public const string corner_left_down = "\uE0A3";
    public const string corner_left_up = "\uE0A4";
    public const string corner_right_down = "\uE0A5";
    public const string corner_right_up = "\uE0A6";
    public const string corner_up_left = "\uE0A7";
    public const string corner_up_right = "\uE0A8";
    public const string cpu = "\uE0A9";
    public const string creative_commons = "\uE3B2";
    public const string credit_card = "\uE0AA";
    public const string croissant = "\uE2AE";
    public const string crop = "\uE0AB";
    public const string cross = "\uE1E5";
    public const string crosshair = "\uE0AC";
    public const string crown = "\uE1D6";
    public const string cuboid = "\uE524";
    public const string cup_soda = "\uE2D1";
    public const string curly_braces = "\uE36A";
    public const string currency = "\uE230";
    public const string cylinder = "\uE525";
    public const string dam = "\uE606";
    public const string database = "\uE0AD";
    public const string database_arrow_down = "\uE716";
    public const string database_arrow_up = "\uE717";
    public const string database_backup = "\uE3AB";
    public const string database_check = "\uE718";
    public const string database_minus = "\uE719";
    public const string database_plus = "\uE71A";
    public const string database_search = "\uE6B1";
    public const string database_x = "\uE71B";
    public const string database_zap = "\uE50B";
    public const string decimals_arrow_left = "\uE65C";
    public const string decimals_arrow_right = "\uE65D";
    public const string delete = "\uE0AE";
    public const string dessert = "\uE4BB";
    public const string diameter = "\uE526";
    public const string diamond = "\uE2D2";
    public const string diamond_minus = "\uE5E1";
    public const string diamond_percent = "\uE51B";
    public const string diamond_plus = "\uE5E2";
    public const string dice_1 = "\uE287";
    public const string dice_2 = "\uE288";
    public const string dice_3 = "\uE289";
    public const string dice_4 = "\uE28A";
    public const string dice_5 = "\uE28B";
    public const string dice_6 = "\uE28C";
    public const string dices = "\uE2C5";
    public const string diff = "\uE30C";
    public const string disc = "\uE0AF";
    public const string disc_2 = "\uE3F6";
    public const string disc_3 = "\uE494";
    public const string disc_album = "\uE55C";
    public const string divide = "\uE0B0";
    public const string divide_circle = "\uE07D";
    public const string divide_square = "\uE16D";
    public const string dna = "\uE393";
    public const string dna_off = "\uE394";
    public const string dock = "\uE5D3";
    public const string dog = "\uE38D";
    public const string dollar_sign = "\uE0B1";
    public const string donut = "\uE4BC";
    public const string door_closed = "\uE3D5";
    public const string door_closed_locked = "\uE664";
    public const string door_open = "\uE3D6";
    public const string dot = "\uE44F";
    public const string dot_square = "\uE16E";
    public const string download = "\uE0B2";
    public const string download_cloud = "\uE089";
    public const string drafting_compass = "\uE527";
    public const string drama = "\uE521";
    public const string dribbble = "\uE0B3";
    public const string drill = "\uE58D";
    public const string drone = "\uE676";
    public const string droplet = "\uE0B4";
    public const string droplet_off = "\uE638";
    public const string droplets = "\uE0B5";
    public const string drum = "\uE55D";
    public const string drumstick = "\uE25B";
    public const string dumbbell = "\uE3A1";
    public const string ear = "\uE382";
    public const string ear_off = "\uE383";
    public const string earth = "\uE1F3";
    public const string earth_lock = "\uE5CC";
    public const string eclipse = "\uE59D";
    public const string edit = "\uE172";
    public const string edit_2 = "\uE12F";
    public const string edit_3 = "\uE130";
    public const string egg = "\uE25D";
    public const string egg_fried = "\uE351";
    public const string egg_off = "\uE395";
    public const string ellipse = "\uE6B2";
    public const string ellipsis = "\uE0B6";
    public const string ellipsis_vertical = "\uE0B7";
    public const string equal = "\uE1BD";
    public const string equal_approximately = "\uE634";
    public const string equal_not = "\uE1BE";
    public const string equal_square = "\uE16F";
    public const string eraser = "\uE28F";
    public const string ethernet_port = "\uE620";
    public const string euro = "\uE0B8";
    public const string ev_charger = "\uE697";
    public const string expand = "\uE21A";
    public const string external_link = "\uE0B9";
    public const string eye = "\uE0BA";
    public const string eye_closed = "\uE62E";
    public const string eye_dashed = "\uE701";
    public const string eye_off = "\uE0BB";
    public const string facebook = "\uE0BC";
    public const string factory = "\uE29F";
    public const string fan = "\uE379";
    public const string fast_forward = "\uE0BD";
    public const string feather = "\uE0BE";
    public const string fence = "\uE582";
    public const string ferris_wheel = "\uE47F";
    public const string figma = "\uE0BF";
    /// <summary>
    /// The @ prefix lets this member be named file even though file is a C# keyword in some
    /// positions; the name callers see is file.
    /// </summary>
    public const string @file = "\uE0C0";
    public const string file_archive = "\uE30D";
    public const string file_audio = "\uE31A";
    public const string file_audio_2 = "\uE31A";
    public const string file_axis_3_d = "\uE30E";
    public const string file_axis_3d = "\uE30E";
    public const string file_badge = "\uE30F";
    public const string file_badge_2 = "\uE30F";
    public const string file_bar_chart = "\uE312";
    public const string file_bar_chart_2 = "\uE311";
    public const string file_box = "\uE310";
    public const string file_braces = "\uE36B";
    public const string file_braces_corner = "\uE36C";
    public const string file_chart_column = "\uE311";
    public const string file_chart_column_increasing = "\uE312";
    public const string file_chart_line = "\uE313";
    public const string file_chart_pie = "\uE314";
    public const string file_check = "\uE0C1";
    public const string file_check_2 = "\uE0C2";
    public const string file_check_corner = "\uE0C2";
    public const string file_clock = "\uE315";
    public const string file_code = "\uE0C3";
    public const string file_code_2 = "\uE45E";
    public const string file_code_corner = "\uE45E";
    public const string file_cog = "\uE316";
    public const string file_cog_2 = "\uE316";
    public const string file_diff = "\uE317";
    public const string file_digit = "\uE0C4";
    public const string file_down = "\uE318";
    public const string file_edit = "\uE31F";
    public const string file_exclamation_point = "\uE319";
    public const string file_headphone = "\uE31A";
    public const string file_heart = "\uE31B";
    public const string file_image = "\uE31C";
    public const string file_input = "\uE0C5";
    public const string file_json = "\uE36B";
    public const string file_json_2 = "\uE36C";
    public const string file_key = "\uE31D";
    public const string file_key_2 = "\uE31D";
    public const string file_line_chart = "\uE313";
    public const string file_lock = "\uE31E";
    /// <summary>
    /// Same value as file_lock.
    /// </summary>
    public const string file_lock_2 = "\uE31E";
    public const string file_minus = "\uE0C6";
    public const string file_minus_2 = "\uE0C7";
    public const string file_minus_corner = "\uE0C7";
    public const string file_music = "\uE55E";
    public const string file_output = "\uE0C8";
    public const string file_pen = "\uE31F";
    public const string file_pen_line = "\uE320";
    public const string file_pie_chart = "\uE314";
    public const string file_play = "\uE321";
    public const string file_plus = "\uE0C9";
    public const string file_plus_2 = "\uE0CA";
    public const string file_plus_corner = "\uE0CA";
    public const string file_question = "\uE322";
    public const string file_question_mark = "\uE322";
    public const string file_scan = "\uE323";
    public const string file_search = "\uE0CB";
    public const string file_search_2 = "\uE324";
    public const string file_search_corner = "\uE324";
    public const string file_signal = "\uE325";
    public const string file_signature = "\uE320";
    public const string file_sliders = "\uE5A0";
    public const string file_spreadsheet = "\uE326";
    public const string file_stack = "\uE4A1";
    public const string file_symlink = "\uE327";
    public const string file_terminal = "\uE328";
    public const string file_text = "\uE0CC";
    public const string file_type = "\uE329";
    public const string file_type_2 = "\uE36D";
    public const string file_type_corner = "\uE36D";
    public const string file_up = "\uE32A";
    public const string file_user = "\uE62D";
    public const string file_video = "\uE321";
    public const string file_video_2 = "\uE32B";
    public const string file_video_camera = "\uE32B";
    public const string file_volume = "\uE32C";
    public const string file_volume_2 = "\uE325";
    public const string file_warning = "\uE319";
    public const string file_x = "\uE0CD";
    public const string file_x_2 = "\uE0CE";
    public const string file_x_corner = "\uE0CE";
    public const string files = "\uE0CF";
    public const string film = "\uE0D0";
    public const string filter = "\uE0DC";
    public const string filter_x = "\uE3B5";
    public const string fingerprint = "\uE2CB";
    public const string fingerprint_pattern = "\uE2CB";
    public const string fire_extinguisher = "\uE57E";
    public const string fish = "\uE3A6";
    public const string fish_off = "\uE3B0";
    public const string fish_symbol = "\uE4F4";
    public const string fishing_hook = "\uE6E4";
    public const string fishing_rod = "\uE6B3";
    public const string flag = "\uE0D1";
    public const string flag_off = "\uE292";
    public const string flag_triangle_left = "\uE237";
    public const string flag_triangle_right = "\uE238";
    public const string flame = "\uE0D2";
    public const string flame_kindling = "\uE53A";
    public const string flashlight = "\uE0D3";
    public const string flashlight_off = "\uE0D4";
    public const string flask_conical = "\uE0D5";
    public const string flask_conical_off = "\uE396";
    public const string flask_round = "\uE0D6";
    public const string flip_horizontal = "\uE35D";
    public const string flip_horizontal_2 = "\uE35E";
    public const string flip_vertical = "\uE35F";
    public const string flip_vertical_2 = "\uE360";
    public const string flower = "\uE2D3";
    public const string flower_2 = "\uE2D4";
    public const string focus = "\uE29E";
    public const string fold_horizontal = "\uE43B";
    public const string fold_vertical = "\uE43C";
    public const string folder = "\uE0D7";
    public const string folder_archive = "\uE32D";
    public const string folder_bookmark = "\uE6F1";
    public const string folder_check = "\uE32E";
    public const string folder_clock = "\uE32F";
    public const string folder_closed = "\uE330";
    public const string folder_code = "\uE5FB";
    public const string folder_cog = "\uE331";
    public const string folder_cog_2 = "\uE331";
    public const string folder_dot = "\uE4C5";
    public const string folder_down = "\uE332";
    public const string folder_edit = "\uE338";
    public const string folder_git = "\uE409";
    public const string folder_git_2 = "\uE40A";
    public const string folder_heart = "\uE333";
    public const string folder_input = "\uE334";
    public const string folder_kanban = "\uE4C6";
    public const string folder_key = "\uE335";
    public const string folder_lock = "\uE336";
    public const string folder_minus = "\uE0D8";
    public const string folder_open = "\uE247";
    public const string folder_open_dot = "\uE4C7";
    public const string folder_output = "\uE337";
    public const string folder_pen = "\uE338";
    public const string folder_plus = "\uE0D9";
    public const string folder_root = "\uE4C8";
    public const string folder_search = "\uE339";
    public const string folder_search_2 = "\uE33A";
    public const string folder_symlink = "\uE33B";
    public const string folder_sync = "\uE4C9";
    public const string folder_tree = "\uE33C";
    public const string folder_up = "\uE33D";
    public const string folder_x = "\uE33E";
    public const string folders = "\uE33F";
    public const string footprints = "\uE3B9";
    public const string fork_knife = "\uE2F6";
    public const string fork_knife_crossed = "\uE2F7";
    public const string forklift = "\uE3C1";
    public const string form = "\uE6A8";
    public const string form_input = "\uE21F";
    public const string forward = "\uE229";
    public const string frame = "\uE291";
    public const string framer = "\uE0DA";
    public const string frown = "\uE0DB";
    public const string fuel = "\uE2AF";
    public const string fullscreen = "\uE534";
    public const string function_square = "\uE22D";
    public const string funnel = "\uE0DC";
    public const string funnel_plus = "\uE0DD";
    public const string funnel_x = "\uE3B5";
    public const string gallery_horizontal = "\uE4CE";
    public const string gallery_horizontal_end = "\uE4CF";
    public const string gallery_thumbnails = "\uE4D0";
    public const string gallery_vertical = "\uE4D1";
    public const string gallery_vertical_end = "\uE4D2";
    public const string gamepad = "\uE0DE";
    public const string gamepad_2 = "\uE0DF";
    public const string gamepad_directional = "\uE69B";
    public const string gantt_chart = "\uE4C4";
    public const string gantt_chart_square = "\uE169";
    public const string gauge = "\uE1BF";
    public const string gauge_circle = "\uE4E1";
    public const string gavel = "\uE0E0";
    public const string gem = "\uE242";
    public const string georgian_lari = "\uE678";
    public const string ghost = "\uE20E";
    public const string gift = "\uE0E1";
    public const string git_branch = "\uE0E2";
    public const string git_branch_minus = "\uE69C";
    public const string git_branch_plus = "\uE1F4";
    public const string git_commit = "\uE0E3";
    public const string git_commit_horizontal = "\uE0E3";
    public const string git_commit_vertical = "\uE552";
    public const string git_compare = "\uE359";
    public const string git_compare_arrows = "\uE553";
    public const string git_fork = "\uE28D";
    public const string git_graph = "\uE554";
    public const string git_merge = "\uE0E4";
    public const string git_merge_conflict = "\uE6B4";
    public const string git_pull_request = "\uE0E5";
    public const string git_pull_request_arrow = "\uE555";
    public const string git_pull_request_closed = "\uE35A";
    public const string git_pull_request_create = "\uE556";
    public const string git_pull_request_create_arrow = "\uE557";
    public const string git_pull_request_draft = "\uE35B";
    public const string github = "\uE0E6";
    public const string gitlab = "\uE0E7";
    public const string glass_water = "\uE2D5";
    public const string glasses = "\uE20D";
    public const string globe = "\uE0E8";
    public const string globe_2 = "\uE1F3";
    public const string globe_check = "\uE6FC";
    public const string globe_lock = "\uE5CD";
    public const string globe_off = "\uE6B5";
    public const string globe_x = "\uE6B6";
    public const string goal = "\uE4A5";
    public const string gpu = "\uE66A";
    public const string grab = "\uE1E6";
    public const string graduation_cap = "\uE234";
    public const string grape = "\uE352";
    public const string grid = "\uE0E9";
    public const string grid_2_x_2 = "\uE4FF";
    public const string grid_2_x_2_check = "\uE5E4";
    public const string grid_2_x_2_plus = "\uE628";
    public const string grid_2_x_2_x = "\uE5E5";
    public const string grid_2x2 = "\uE4FF";
    public const string grid_2x2_check = "\uE5E4";
    public const string grid_2x2_plus = "\uE628";
    public const string grid_2x2_x = "\uE5E5";
    public const string grid_3_x_3 = "\uE0E9";
    public const string grid_3x2 = "\uE66F";
    public const string grid_3x3 = "\uE0E9";
    public const string grip = "\uE3B1";
    public const string grip_horizontal = "\uE0EA";
    public const string grip_vertical = "\uE0EB";
    public const string group = "\uE464";
    public const string guitar = "\uE55F";
    public const string ham = "\uE5D7";
    public const string hamburger = "\uE665";
    public const string hammer = "\uE0EC";
    public const string hand = "\uE1D7";
    public const string hand_coins = "\uE5B8";
    public const string hand_fist = "\uE68B";
    public const string hand_grab = "\uE1E6";
    public const string hand_heart = "\uE5B9";
    public const string hand_helping = "\uE3B8";
    public const string hand_metal = "\uE22C";
    public const string hand_platter = "\uE5BA";
    public const string handbag = "\uE689";
    public const string handshake = "\uE5C0";
    public const string hard_drive = "\uE0ED";
    public const string hard_drive_download = "\uE4E5";
    public const string hard_drive_upload = "\uE4E6";
    public const string hard_hat = "\uE0EE";
    public const string hash = "\uE0EF";
    public const string hat_glasses = "\uE683";
    public const string haze = "\uE0F0";
    public const string hd = "\uE6E5";
    public const string hdmi_port = "\uE4E7";
    public const string heading = "\uE384";
    public const string heading_1 = "\uE385";
    public const string heading_2 = "\uE386";
    public const string heading_3 = "\uE387";
    public const string heading_4 = "\uE388";
    public const string heading_5 = "\uE389";
    public const string heading_6 = "\uE38A";
    public const string headphone_off = "\uE629";
    public const string headphones = "\uE0F1";
    public const string headset = "\uE5BD";
    public const string heart = "\uE0F2";
    public const string heart_crack = "\uE2D6";
    public const string heart_handshake = "\uE2D7";
    public const string heart_minus = "\uE651";
    public const string heart_off = "\uE295";
    public const string heart_plus = "\uE652";
    public const string heart_pulse = "\uE36E";
    public const string heart_x = "\uE6ED";
    public const string heater = "\uE58E";
    public const string helicopter = "\uE69D";
    public const string help_circle = "\uE082";
    public const string helping_hand = "\uE3B8";
    public const string hexagon = "\uE0F3";
    public const string highlighter = "\uE0F4";
    public const string history = "\uE1F5";
    public const string home = "\uE0F5";
    public const string hop = "\uE397";
    public const string hop_off = "\uE398";
    public const string hospital = "\uE5D8";
    public const string hotel = "\uE3E2";
    public const string hourglass = "\uE296";
    public const string house = "\uE0F5";
    public const string house_heart = "\uE695";
    public const string house_plug = "\uE5F0";
    public const string house_plus = "\uE5F1";
    public const string house_wifi = "\uE63C";
    public const string ice_cream = "\uE353";
    public const string ice_cream_2 = "\uE3A7";
    public const string ice_cream_bowl = "\uE3A7";
    /// <summary>
    /// Same codepoint as ice_cream.
    /// </summary>
    public const string ice_cream_cone = "\uE353";
    public const string id_card = "\uE617";
    public const string id_card_lanyard = "\uE670";
    public const string image = "\uE0F6";
    public const string image_down = "\uE53C";
    public const string image_minus = "\uE1F6";
    public const string image_off = "\uE1C0";
    public const string image_play = "\uE5DF";
    public const string image_plus = "\uE1F7";
    public const string image_up = "\uE5CB";
    public const string image_upscale = "\uE637";
    public const string images = "\uE5C4";
    public const string import = "\uE22F";
    public const string inbox = "\uE0F7";
    public const string indent = "\uE108";
    public const string indent_decrease = "\uE107";
    public const string indent_increase = "\uE108";
    public const string indian_rupee = "\uE0F8";
    public const string infinity = "\uE1E7";
    public const string info = "\uE0F9";
    public const string inspect = "\uE202";
    public const string inspection_panel = "\uE583";
    public const string instagram = "\uE0FA";
    public const string italic = "\uE0FB";
    public const string iteration_ccw = "\uE423";
    public const string iteration_cw = "\uE424";
    public const string japanese_yen = "\uE0FC";
    public const string joystick = "\uE355";
    public const string kanban = "\uE4DC";
    public const string kanban_square = "\uE170";
    public const string kanban_square_dashed = "\uE16C";
    public const string kayak = "\uE68F";
    public const string key = "\uE0FD";
    public const string key_round = "\uE4A3";
    public const string key_square = "\uE4A4";
    public const string keyboard = "\uE284";
    public const string keyboard_music = "\uE560";
    public const string keyboard_off = "\uE5DE";
    public const string lamp = "\uE2D8";
    public const string lamp_ceiling = "\uE2D9";
    public const string lamp_desk = "\uE2DA";
    public const string lamp_floor = "\uE2DB";
    public const string lamp_wall_down = "\uE2DC";
    public const string lamp_wall_up = "\uE2DD";
    public const string land_plot = "\uE528";
    public const string landmark = "\uE23A";
    public const string languages = "\uE0FE";
    public const string laptop = "\uE1CD";
    public const string laptop_2 = "\uE1D8";
    public const string laptop_minimal = "\uE1D8";
    public const string laptop_minimal_check = "\uE632";
    public const string lasso = "\uE1CE";
    public const string lasso_select = "\uE1CF";
    public const string laugh = "\uE300";
    public const string layers = "\uE529";
    public const string layers_2 = "\uE52A";
    public const string layers_3 = "\uE529";
    public const string layers_minus = "\uE6EE";
    public const string layers_plus = "\uE6E6";
    public const string layout = "\uE12C";
    public const string layout_dashboard = "\uE1C1";
    public const string layout_grid = "\uE0FF";
    public const string layout_list = "\uE1D9";
    public const string layout_panel_left = "\uE470";
    public const string layout_panel_top = "\uE471";
    public const string layout_template = "\uE207";
    public const string leaf = "\uE2DE";
    public const string leafy_green = "\uE46F";
    public const string lectern = "\uE5E9";
    public const string lens_concave = "\uE6B7";
    public const string lens_convex = "\uE6B8";
    public const string letter_text = "\uE605";
    public const string library = "\uE100";
    public const string library_big = "\uE54E";
    public const string library_square = "\uE54F";
    public const string life_buoy = "\uE101";
    public const string ligature = "\uE43A";
    public const string lightbulb = "\uE1C2";
    public const string lightbulb_off = "\uE208";
    public const string line_chart = "\uE2A5";
    public const string line_dot_right_horizontal = "\uE6B9";
    public const string line_squiggle = "\uE67A";
    public const string line_style = "\uE6DA";
    public const string link = "\uE102";
    public const string link_2 = "\uE103";
    public const string link_2_off = "\uE104";
    public const string linkedin = "\uE105";
    public const string list = "\uE106";
    public const string list_check = "\uE5FA";
    public const string list_checks = "\uE1D0";
    public const string list_chevrons_down_up = "\uE694";
    public const string list_chevrons_up_down = "\uE696";
    public const string list_collapse = "\uE59B";
    public const string list_end = "\uE2DF";
    public const string list_filter = "\uE460";
    public const string list_filter_plus = "\uE639";
    public const string list_indent_decrease = "\uE107";
    public const string list_indent_increase = "\uE108";
    public const string list_minus = "\uE23E";
    public const string list_music = "\uE2E0";
    public const string list_ordered = "\uE1D1";
    public const string list_plus = "\uE23F";
    public const string list_restart = "\uE452";
    public const string list_sort_ascending = "\uE702";
    public const string list_sort_descending = "\uE703";
    public const string list_start = "\uE2E1";
    public const string list_todo = "\uE4C3";
    public const string list_tree = "\uE408";
    public const string list_video = "\uE2E2";
    public const string list_x = "\uE240";
    public const string loader = "\uE109";
    public const string loader_2 = "\uE10A";
    public const string loader_circle = "\uE10A";
    public const string loader_pinwheel = "\uE5E6";
    public const string locate = "\uE1DA";
    public const string locate_fixed = "\uE1DB";
    public const string locate_off = "\uE282";
    public const string location_edit = "\uE655";
    public const string @lock = "\uE10B";
    public const string lock_keyhole = "\uE531";
    public const string lock_keyhole_open = "\uE532";
    public const string lock_open = "\uE10C";
    public const string log_in = "\uE10D";
    public const string log_out = "\uE10E";
    public const string logs = "\uE5F4";
    public const string lollipop = "\uE4BD";
    public const string luggage = "\uE2CA";
    public const string m_square = "\uE503";
    public const string magnet = "\uE2B5";
    public const string mail = "\uE10F";
    public const string mail_check = "\uE361";
    public const string mail_minus = "\uE362";
    public const string mail_open = "\uE363";
    public const string mail_plus = "\uE364";
    public const string mail_question = "\uE365";
    public const string mail_question_mark = "\uE365";
    public const string mail_search = "\uE366";
    public const string mail_warning = "\uE367";
    public const string mail_x = "\uE368";
    public const string mailbox = "\uE3D4";
    public const string mails = "\uE369";
    public const string map = "\uE110";
    public const string map_minus = "\uE686";
    public const string map_pin = "\uE111";
    public const string map_pin_check = "\uE60F";
    public const string map_pin_check_inside = "\uE610";
    public const string map_pin_house = "\uE61C";
    public const string map_pin_minus = "\uE611";
    public const string map_pin_minus_inside = "\uE612";
    public const string map_pin_off = "\uE2A6";
    public const string map_pin_pen = "\uE655";
    public const string map_pin_plus = "\uE613";
    public const string map_pin_plus_inside = "\uE614";
    public const string map_pin_search = "\uE6DE";
    public const string map_pin_x = "\uE615";
    public const string map_pin_x_inside = "\uE616";
    public const string map_pinned = "\uE53D";
    public const string map_plus = "\uE63F";
    public const string mars = "\uE641";
    public const string mars_stroke = "\uE642";
    public const string martini = "\uE2E3";
    public const string maximize = "\uE112";
    public const string maximize_2 = "\uE113";
    public const string medal = "\uE36F";
    public const string megaphone = "\uE235";
    public const string megaphone_off = "\uE370";
    public const string meh = "\uE114";
    public const string memory_stick = "\uE445";
    public const string menu = "\uE115";
    public const string menu_square = "\uE453";
    public const string merge = "\uE43F";
    public const string message_circle = "\uE116";
    public const string message_circle_check = "\uE6BA";
    public const string message_circle_code = "\uE562";
    public const string message_circle_dashed = "\uE563";
    public const string message_circle_heart = "\uE564";
    public const string message_circle_more = "\uE565";
    public const string message_circle_off = "\uE566";
    public const string message_circle_plus = "\uE567";
    public const string message_circle_question = "\uE568";
    public const string message_circle_question_mark = "\uE568";
    public const string message_circle_reply = "\uE569";
    public const string message_circle_warning = "\uE56A";
    public const string message_circle_x = "\uE56B";
    public const string message_square = "\uE117";
    public const string message_square_check = "\uE6BB";
    public const string message_square_code = "\uE56C";
    public const string message_square_dashed = "\uE40B";
    public const string message_square_diff = "\uE56D";
    public const string message_square_dot = "\uE56E";
    public const string message_square_heart = "\uE56F";
    public const string message_square_lock = "\uE62C";
    public const string message_square_more = "\uE570";
    public const string message_square_off = "\uE571";
    public const string message_square_plus = "\uE40C";
    public const string message_square_quote = "\uE572";
    public const string message_square_reply = "\uE573";
    public const string message_square_share = "\uE574";
    public const string message_square_text = "\uE575";
    public const string message_square_warning = "\uE576";
    public const string message_square_x = "\uE577";
    public const string messages_square = "\uE40D";
    public const string metronome = "\uE6BC";
    public const string mic = "\uE118";
    public const string mic_2 = "\uE349";
    public const string mic_off = "\uE119";
    public const string mic_vocal = "\uE349";
    public const string microchip = "\uE61A";
    public const string microscope = "\uE2E4";
    public const string microwave = "\uE37A";
    public const string milestone = "\uE298";
    public const string milk = "\uE399";
    public const string milk_off = "\uE39A";
    public const string minimize = "\uE11A";
    public const string minimize_2 = "\uE11B";
    public const string minus = "\uE11C";
    public const string minus_circle = "\uE07E";
    public const string minus_square = "\uE171";
    public const string mirror_rectangular = "\uE6BD";
    public const string mirror_round = "\uE6BE";
    public const string monitor = "\uE11D";
    public const string monitor_check = "\uE482";
    public const string monitor_cloud = "\uE699";
    public const string monitor_cog = "\uE603";
    public const string monitor_dot = "\uE483";
    public const string monitor_down = "\uE421";
    public const string monitor_off = "\uE1DC";
    public const string monitor_pause = "\uE484";
    public const string monitor_play = "\uE485";
    public const string monitor_smartphone = "\uE3A2";
    public const string monitor_speaker = "\uE210";
    public const string monitor_stop = "\uE486";
    public const string monitor_up = "\uE422";
    public const string monitor_x = "\uE487";
    public const string moon = "\uE11E";
    public const string moon_star = "\uE410";
    public const string more_horizontal = "\uE0B6";
    public const string more_vertical = "\uE0B7";
    public const string motorbike = "\uE698";
    public const string mountain = "\uE231";
    public const string mountain_snow = "\uE232";
    public const string mouse = "\uE28E";
    public const string mouse_left = "\uE6BF";
    public const string mouse_off = "\uE5DB";
    public const string mouse_pointer = "\uE11F";
    public const string mouse_pointer_2 = "\uE1C3";
    public const string mouse_pointer_2_off = "\uE6A6";
    public const string mouse_pointer_ban = "\uE5E7";
    public const string mouse_pointer_click = "\uE120";
    public const string mouse_pointer_square_dashed = "\uE509";
    public const string mouse_right = "\uE6C0";
    public const string move = "\uE121";
    public const string move_3_d = "\uE2E5";
    /// <summary>
    /// Same value as move_3_d; the names differ only by an underscore.
    /// </summary>
    public const string move_3d = "\uE2E5";
    public const string move_diagonal = "\uE1C4";
    public const string move_diagonal_2 = "\uE1C5";
    public const string move_down = "\uE48C";
    public const string move_down_left = "\uE48D";
    public const string move_down_right = "\uE48E";
    public const string move_horizontal = "\uE1C6";
    public const string move_left = "\uE48F";
    public const string move_right = "\uE490";
    public const string move_up = "\uE491";
    public const string move_up_left = "\uE492";
    public const string move_up_right = "\uE493";
    public const string move_vertical = "\uE1C7";
    public const string music = "\uE122";
    public const string music_2 = "\uE34A";
    public const string music_3 = "\uE34B";
    public const string music_4 = "\uE34C";
    public const string navigation = "\uE123";
    public const string navigation_2 = "\uE124";
    public const string navigation_2_off = "\uE2A7";
    public const string navigation_off = "\uE2A8";
    public const string network = "\uE125";
    public const string newspaper = "\uE348";
    public const string nfc = "\uE3C3";
    public const string non_binary = "\uE643";
    public const string notebook = "\uE595";
    public const string notebook_pen = "\uE596";
    public const string notebook_tabs = "\uE597";
    public const string notebook_text = "\uE598";
    public const string notepad_text = "\uE599";
    public const string notepad_text_dashed = "\uE59A";
    public const string nut = "\uE39B";
    public const string nut_off = "\uE39C";
    public const string octagon = "\uE126";
    public const string octagon_alert = "\uE127";
    public const string octagon_minus = "\uE627";
    public const string octagon_pause = "\uE21B";
    public const string octagon_x = "\uE128";
    public const string omega = "\uE619";
    public const string option = "\uE1F8";
    public const string orbit = "\uE3E7";
    public const string origami = "\uE5E3";
    public const string outdent = "\uE107";
    public const string package = "\uE129";
    public const string package_2 = "\uE340";
    public const string package_check = "\uE266";
    public const string package_minus = "\uE267";
    public const string package_open = "\uE2CC";
    public const string package_plus = "\uE268";
    public const string package_search = "\uE269";
    public const string package_x = "\uE26A";
    public const string paint_bucket = "\uE2E6";
    public const string paint_roller = "\uE59E";
    public const string paintbrush = "\uE2E7";
    public const string paintbrush_2 = "\uE2E8";
    public const string paintbrush_vertical = "\uE2E8";
    public const string palette = "\uE1DD";
    public const string palmtree = "\uE281";
    public const string panda = "\uE668";
    public const string panel_bottom = "\uE42C";
    public const string panel_bottom_close = "\uE42D";
    public const string panel_bottom_dashed = "\uE42E";
    public const string panel_bottom_inactive = "\uE42E";
    public const string panel_bottom_open = "\uE42F";
    public const string panel_left = "\uE12A";
    public const string panel_left_close = "\uE21C";
    public const string panel_left_dashed = "\uE430";
    public const string panel_left_inactive = "\uE430";
    public const string panel_left_open = "\uE21D";
    public const string panel_left_right_dashed = "\uE692";
    public const string panel_right = "\uE431";
    public const string panel_right_close = "\uE432";
    public const string panel_right_dashed = "\uE433";
    public const string panel_right_inactive = "\uE433";
    public const string panel_right_open = "\uE434";
    public const string panel_top = "\uE435";
    public const string panel_top_bottom_dashed = "\uE693";
    public const string panel_top_close = "\uE436";
    public const string panel_top_dashed = "\uE437";
    public const string panel_top_inactive = "\uE437";
    public const string panel_top_open = "\uE438";
    public const string panels_left_bottom = "\uE12B";
    public const string panels_left_right = "\uE099";
    public const string panels_right_bottom = "\uE588";
    public const string panels_top_bottom = "\uE58A";
    public const string panels_top_left = "\uE12C";
    public const string paper_bag = "\uE71D";
    public const string paperclip = "\uE12D";
    public const string parasol = "\uE6FD";
    public const string parentheses = "\uE444";
    public const string parking_circle = "\uE3C9";
    public const string parking_circle_off = "\uE3CA";
    public const string parking_meter = "\uE500";
    public const string parking_square = "\uE3CB";
    public const string parking_square_off = "\uE3CC";
    public const string party_popper = "\uE343";
    public const string pause = "\uE12E";
    public const string pause_circle = "\uE07F";
    public const string pause_octagon = "\uE21B";
    public const string paw_print = "\uE4F5";
    public const string pc_case = "\uE446";
    public const string pen = "\uE12F";
    public const string pen_box = "\uE172";
    public const string pen_line = "\uE130";
    public const string pen_off = "\uE5EE";
    public const string pen_square = "\uE172";
    public const string pen_tool = "\uE131";
    public const string pencil = "\uE1F9";
    public const string pencil_line = "\uE4F0";
    public const string pencil_off = "\uE5EF";
    public const string pencil_ruler = "\uE4F1";
    public const string pencil_sparkles = "\uE70F";
    public const string pentagon = "\uE52B";
    public const string percent = "\uE132";
    public const string percent_circle = "\uE51A";
    public const string percent_diamond = "\uE51B";
    public const string percent_square = "\uE51C";
    public const string person_standing = "\uE21E";
    public const string phi = "\uE71C";
    public const string philippine_peso = "\uE604";
    public const string phone = "\uE133";
    public const string phone_call = "\uE134";
    public const string phone_forwarded = "\uE135";
    public const string phone_incoming = "\uE136";
    public const string phone_missed = "\uE137";
    public const string phone_off = "\uE138";
    public const string phone_outgoing = "\uE139";
    public const string pi = "\uE472";
    public const string pi_square = "\uE488";
    public const string piano = "\uE561";
    public const string pickaxe = "\uE5C6";
    public const string picture_in_picture = "\uE3AE";
    public const string picture_in_picture_2 = "\uE3AF";
    public const string pie_chart = "\uE06B";
    public const string piggy_bank = "\uE13A";
    public const string pilcrow = "\uE3A3";
    public const string pilcrow_left = "\uE5DC";
    public const string pilcrow_right = "\uE5DD";
    public const string pilcrow_square = "\uE48B";
    public const string pill = "\uE3BD";
    public const string pill_bottle = "\uE5EA";
    public const string pin = "\uE259";
    public const string pin_off = "\uE2B6";
    public const string pipette = "\uE13B";
    public const string pizza = "\uE354";
    public const string plane = "\uE1DE";
    public const string plane_landing = "\uE3CD";
    public const string plane_takeoff = "\uE3CE";
    public const string play = "\uE13C";
    public const string play_circle = "\uE080";
    public const string play_off = "\uE6FE";
    public const string play_square = "\uE481";
    public const string plug = "\uE37F";
    public const string plug_2 = "\uE380";
    public const string plug_zap = "\uE45C";
    public const string plug_zap_2 = "\uE45C";
    public const string plus = "\uE13D";
    public const string plus_circle = "\uE081";
    public const string plus_square = "\uE173";
    public const string pocket = "\uE13E";
    public const string pocket_knife = "\uE4A0";
    public const string podcast = "\uE1FA";
    public const string podium = "\uE704";
    public const string pointer = "\uE1E8";
    public const string pointer_off = "\uE57F";
    public const string popcorn = "\uE4BE";
    public const string popsicle = "\uE4BF";
    public const string pound_sterling = "\uE13F";
    public const string power = "\uE140";
    public const string power_circle = "\uE550";
    public const string power_off = "\uE209";
    public const string power_square = "\uE551";
    public const string presentation = "\uE4AE";
    public const string printer = "\uE141";
    public const string printer_check = "\uE5F5";
    public const string printer_x = "\uE6C1";
    public const string projector = "\uE4AF";
    public const string proportions = "\uE5CF";
    public const string puzzle = "\uE29C";
    public const string pyramid = "\uE52C";
    public const string qr_code = "\uE1DF";
    public const string quote = "\uE239";
    public const string rabbit = "\uE4F6";
    public const string radar = "\uE497";
    public const string radiation = "\uE442";
    public const string radical = "\uE5C2";
    public const string radio = "\uE142";
    public const string radio_off = "\uE6DD";
    public const string radio_receiver = "\uE1FB";
    public const string radio_tower = "\uE404";
    public const string radius = "\uE52D";
    public const string rail_symbol = "\uE501";
    public const string rainbow = "\uE4C2";
    public const string rat = "\uE3EB";
    public const string ratio = "\uE4E8";
    public const string receipt = "\uE3D3";
    public const string receipt_cent = "\uE5A5";
    public const string receipt_euro = "\uE5A6";
    public const string receipt_indian_rupee = "\uE5A7";
    public const string receipt_japanese_yen = "\uE5A8";
    public const string receipt_pound_sterling = "\uE5A9";
    public const string receipt_russian_ruble = "\uE5AA";
    public const string receipt_swiss_franc = "\uE5AB";
    public const string receipt_text = "\uE5AC";
    public const string receipt_turkish_lira = "\uE67F";
    public const string rectangle_circle = "\uE673";
    public const string rectangle_ellipsis = "\uE21F";
    public const string rectangle_goggles = "\uE656";
    public const string rectangle_horizontal = "\uE376";
    public const string rectangle_vertical = "\uE377";
    public const string recycle = "\uE2E9";
    public const string redo = "\uE143";
    public const string redo_2 = "\uE2A0";
    public const string redo_dot = "\uE450";
    public const string refresh_ccw = "\uE144";
    public const string refresh_ccw_dot = "\uE4B2";
    public const string refresh_cw = "\uE145";
    public const string refresh_cw_off = "\uE498";
    public const string refrigerator = "\uE37B";
    public const string regex = "\uE1FC";
    public const string remove_formatting = "\uE3B3";
    public const string repeat = "\uE146";
    public const string repeat_1 = "\uE1FD";
    public const string repeat_2 = "\uE411";
    public const string repeat_off = "\uE6F3";
    public const string replace = "\uE3DB";
    public const string replace_all = "\uE3DC";
    public const string reply = "\uE22A";
    public const string reply_all = "\uE22B";
    public const string rewind = "\uE147";
    public const string ribbon = "\uE558";
    public const string road = "\uE6D9";
    public const string rocket = "\uE286";
    public const string rocking_chair = "\uE233";
    public const string roller_coaster = "\uE480";
    public const string rose = "\uE691";
    public const string rotate_3_d = "\uE2EA";
    /// <summary>
    /// Same codepoint as rotate_3_d; only the underscore differs.
    /// </summary>
    public const string rotate_3d = "\uE2EA";
    public const string rotate_ccw = "\uE148";
    public const string rotate_ccw_key = "\uE650";
    public const string rotate_ccw_square = "\uE5D0";
    public const string rotate_cw = "\uE149";
    public const string rotate_cw_square = "\uE5D1";
    public const string route = "\uE53E";
    public const string route_off = "\uE53F";
    public const string router = "\uE3BF";
    public const string rows = "\uE439";
    public const string rows_2 = "\uE439";
    public const string rows_3 = "\uE58A";
    public const string rows_4 = "\uE58B";
    public const string rss = "\uE14A";
    public const string ruler = "\uE14B";
    public const string ruler_dimension_line = "\uE662";
    public const string russian_ruble = "\uE14C";
    public const string sailboat = "\uE37E";
    public const string salad = "\uE3A8";
    public const string sandwich = "\uE3A9";
    public const string satellite = "\uE447";
    public const string satellite_dish = "\uE448";
    public const string saudi_riyal = "\uE64B";
    public const string save = "\uE14D";
    public const string save_all = "\uE40F";
    public const string save_check = "\uE710";
    public const string save_off = "\uE5F3";
    public const string save_pen = "\uE705";
    public const string save_plus = "\uE706";
    public const string scale = "\uE212";
    public const string scale_3_d = "\uE2EB";
    public const string scale_3d = "\uE2EB";
    public const string scaling = "\uE2EC";
    public const string scan = "\uE257";
    public const string scan_barcode = "\uE535";
    public const string scan_eye = "\uE536";
    public const string scan_face = "\uE371";
    public const string scan_heart = "\uE63A";
    public const string scan_line = "\uE258";
    public const string scan_qr_code = "\uE5F6";
    public const string scan_search = "\uE537";
    public const string scan_text = "\uE538";
    public const string scatter_chart = "\uE48A";
    public const string school = "\uE3E3";
    public const string school_2 = "\uE3E5";
    public const string scissors = "\uE14E";
    public const string scissors_line_dashed = "\uE4E9";
    public const string scissors_square = "\uE4EC";
    public const string scissors_square_dashed_bottom = "\uE4EB";
    public const string scooter = "\uE6AC";
    public const string screen_share = "\uE14F";
    public const string screen_share_off = "\uE150";
    public const string scroll = "\uE2ED";
    public const string scroll_text = "\uE45F";
    public const string search = "\uE151";
    public const string search_alert = "\uE6E7";
    public const string search_check = "\uE4AA";
    public const string search_code = "\uE4AB";
    public const string search_slash = "\uE4AC";
    public const string search_x = "\uE4AD";
    public const string section = "\uE5E8";
    public const string send = "\uE152";
    public const string send_horizonal = "\uE4F2";
    /// <summary>
    /// Same codepoint as send_horizonal above, which differs in spelling by one letter.
    /// </summary>
    public const string send_horizontal = "\uE4F2";
    public const string send_to_back = "\uE4F3";
    public const string separator_horizontal = "\uE1C8";
    public const string separator_vertical = "\uE1C9";
    public const string server = "\uE153";
    public const string server_cog = "\uE341";
    public const string server_crash = "\uE1E9";
    public const string server_off = "\uE1EA";
    public const string settings = "\uE154";
    public const string settings_2 = "\uE245";
    public const string shapes = "\uE4B3";
    public const string share = "\uE155";
    public const string share_2 = "\uE156";
    public const string sheet = "\uE157";
    public const string shell = "\uE4F7";
    public const string shelving_unit = "\uE6C2";
    public const string shield = "\uE158";
    public const string shield_alert = "\uE1FE";
    public const string shield_ban = "\uE159";
    public const string shield_check = "\uE1FF";
    public const string shield_close = "\uE200";
    public const string shield_cog = "\uE6E9";
    public const string shield_cog_corner = "\uE6E8";
    public const string shield_ellipsis = "\uE516";
    public const string shield_half = "\uE517";
    public const string shield_minus = "\uE518";
    public const string shield_off = "\uE15A";
    public const string shield_plus = "\uE519";
    public const string shield_question = "\uE40E";
    public const string shield_question_mark = "\uE40E";
    public const string shield_user = "\uE647";
    public const string shield_x = "\uE200";
    public const string ship = "\uE3BA";
    public const string ship_wheel = "\uE502";
    public const string shirt = "\uE1CA";
    public const string shopping_bag = "\uE15B";
    public const string shopping_basket = "\uE4EA";
    public const string shopping_cart = "\uE15C";
    public const string shovel = "\uE15D";
    public const string shower_head = "\uE37C";
    public const string shredder = "\uE65B";
    public const string shrimp = "\uE649";
    public const string shrink = "\uE220";
    public const string shrub = "\uE2EE";
    public const string shuffle = "\uE15E";
    public const string sidebar = "\uE12A";
    public const string sidebar_close = "\uE21C";
    public const string sidebar_open = "\uE21D";
    public const string sigma = "\uE201";
    public const string sigma_square = "\uE489";
    public const string signal = "\uE25F";
    public const string signal_high = "\uE260";
    public const string signal_low = "\uE261";
    public const string signal_medium = "\uE262";
    public const string signal_zero = "\uE263";
    public const string signature = "\uE5F2";
    public const string signpost = "\uE540";
    public const string signpost_big = "\uE541";
    public const string siren = "\uE2EF";
    public const string skip_back = "\uE15F";
    public const string skip_forward = "\uE160";
    public const string skull = "\uE221";
    public const string slack = "\uE161";
    public const string slash = "\uE51D";
    public const string slash_square = "\uE174";
    public const string slice = "\uE2F0";
    public const string sliders = "\uE162";
    public const string sliders_horizontal = "\uE29A";
    public const string sliders_vertical = "\uE162";
    public const string smartphone = "\uE163";
    public const string smartphone_charging = "\uE22E";
    public const string smartphone_nfc = "\uE3C4";
    public const string smile = "\uE164";
    public const string smile_plus = "\uE301";
    public const string snail = "\uE4F8";
    public const string snowflake = "\uE165";
    public const string soap_dispenser_droplet = "\uE669";
    public const string sofa = "\uE2C4";
    public const string solar_panel = "\uE69F";
    public const string sort_asc = "\uE04C";
    /// <summary>
    /// Same codepoint as arrow_down_wide_narrow.
    /// </summary>
    public const string sort_desc = "\uE047";
    public const string soup = "\uE3AA";
    public const string space = "\uE3DD";
    public const string spade = "\uE499";
    public const string sparkle = "\uE47E";
    public const string sparkles = "\uE412";
    public const string speaker = "\uE166";
    public const string speech = "\uE51E";
    public const string spell_check = "\uE49A";
    public const string spell_check_2 = "\uE49B";
    public const string spline = "\uE38B";
    public const string spline_pointer = "\uE64F";
    public const string split = "\uE440";
    public const string split_square_horizontal = "\uE3B6";
    public const string split_square_vertical = "\uE3B7";
    public const string spool = "\uE677";
    public const string sport_shoe = "\uE6DB";
    public const string spotlight = "\uE682";
    public const string spray_can = "\uE495";
    public const string sprout = "\uE1EB";
    public const string square = "\uE167";
    public const string square_activity = "\uE4B4";
    public const string square_arrow_down = "\uE427";
    public const string square_arrow_down_left = "\uE4B5";
    public const string square_arrow_down_right = "\uE4B6";
    public const string square_arrow_left = "\uE428";
    public const string square_arrow_out_down_left = "\uE5A1";
    public const string square_arrow_out_down_right = "\uE5A2";
    public const string square_arrow_out_up_left = "\uE5A3";
    public const string square_arrow_out_up_right = "\uE5A4";
    public const string square_arrow_right = "\uE429";
    public const string square_arrow_right_enter = "\uE6C3";
    public const string square_arrow_right_exit = "\uE6C4";
    public const string square_arrow_up = "\uE42A";
    public const string square_arrow_up_left = "\uE4B7";
    public const string square_arrow_up_right = "\uE4B8";
    public const string square_asterisk = "\uE168";
    public const string square_bottom_dashed_scissors = "\uE4EB";
    public const string square_centerline_dashed_horizontal = "\uE6C5";
    public const string square_centerline_dashed_vertical = "\uE6C6";
    public const string square_chart_gantt = "\uE169";
    public const string square_check = "\uE559";
    public const string square_check_big = "\uE16A";
    public const string square_chevron_down = "\uE3CF";
    public const string square_chevron_left = "\uE3D0";
    public const string square_chevron_right = "\uE3D1";
    public const string square_chevron_up = "\uE3D2";
    public const string square_code = "\uE16B";
    public const string square_dashed = "\uE1CB";
    public const string square_dashed_bottom = "\uE4C0";
    public const string square_dashed_bottom_code = "\uE4C1";
    public const string square_dashed_kanban = "\uE16C";
    public const string square_dashed_mouse_pointer = "\uE509";
    public const string square_dashed_text = "\uE6EA";
    public const string square_dashed_top_solid = "\uE66C";
    public const string square_divide = "\uE16D";
    public const string square_dot = "\uE16E";
    public const string square_equal = "\uE16F";
    public const string square_function = "\uE22D";
    public const string square_gantt_chart = "\uE169";
    public const string square_kanban = "\uE170";
    public const string square_library = "\uE54F";
    public const string square_m = "\uE503";
    public const string square_menu = "\uE453";
    public const string square_minus = "\uE171";
    public const string square_mouse_pointer = "\uE202";
    /// <summary>
    /// Equal to parking_square; square_parking_off on the next line matches parking_square_off.
    /// </summary>
    public const string square_parking = "\uE3CB";
    public const string square_parking_off = "\uE3CC";
    public const string square_pause = "\uE684";
    public const string square_pen = "\uE172";
    public const string square_percent = "\uE51C";
    public const string square_pi = "\uE488";
    public const string square_pilcrow = "\uE48B";
    public const string square_play = "\uE481";
    public const string square_plus = "\uE173";
    public const string square_power = "\uE551";
    public const string square_radical = "\uE5C3";
    public const string square_round_corner = "\uE648";
    public const string square_scissors = "\uE4EC";
    public const string square_sigma = "\uE489";
    public const string square_slash = "\uE174";
    /// <summary>
    /// Equal to split_square_horizontal; square_split_vertical on the next line matches
    /// split_square_vertical.
    /// </summary>
    public const string square_split_horizontal = "\uE3B6";
    public const string square_split_vertical = "\uE3B7";
    public const string square_square = "\uE60E";
    public const string square_stack = "\uE4A2";
    public const string square_star = "\uE68E";
    public const string square_stop = "\uE685";
    public const string square_terminal = "\uE20A";
    public const string square_user = "\uE465";
    public const string square_user_round = "\uE466";
    public const string square_x = "\uE175";
    public const string squares_exclude = "\uE657";
    public const string squares_intersect = "\uE658";
    public const string squares_subtract = "\uE659";
    public const string squares_unite = "\uE65A";
    public const string squircle = "\uE57A";
    public const string squircle_dashed = "\uE679";
    public const string squirrel = "\uE49F";
    public const string stamp = "\uE3BB";
    public const string star = "\uE176";
    public const string star_check = "\uE707";
    public const string star_half = "\uE20B";
    public const string star_minus = "\uE708";
    public const string star_off = "\uE2B0";
    public const string star_plus = "\uE709";
    public const string star_x = "\uE70A";
    public const string stars = "\uE412";
    public const string step_back = "\uE3E9";
    public const string step_forward = "\uE3EA";
    public const string stethoscope = "\uE2F1";
    public const string sticker = "\uE302";
    public const string sticky_note = "\uE303";
    public const string sticky_note_check = "\uE6F6";
    public const string sticky_note_minus = "\uE6F7";
    public const string sticky_note_off = "\uE6F8";
    public const string sticky_note_plus = "\uE6F9";
    public const string sticky_note_x = "\uE6FA";
    public const string sticky_notes = "\uE6FB";
    public const string stone = "\uE6EB";
    public const string stop_circle = "\uE083";
    public const string store = "\uE3E4";
    public const string stretch_horizontal = "\uE27C";
    public const string stretch_vertical = "\uE27D";
    public const string strikethrough = "\uE177";
    public const string subscript = "\uE25C";
    public const string subtitles = "\uE3A4";
    public const string summary = "\uE711";
    public const string sun = "\uE178";
    public const string sun_dim = "\uE299";
    public const string sun_medium = "\uE2B1";
    public const string sun_moon = "\uE2B2";
    public const string sun_snow = "\uE372";
    public const string sunrise = "\uE179";
    public const string sunset = "\uE17A";
    public const string superscript = "\uE25E";
    public const string swatch_book = "\uE59F";
    public const string swiss_franc = "\uE17B";
    public const string switch_camera = "\uE17C";
    public const string sword = "\uE2B3";
    public const string swords = "\uE2B4";
    public const string syringe = "\uE2F2";
    public const string table = "\uE17D";
    public const string table_2 = "\uE2F9";
    public const string table_cells_merge = "\uE5C7";
    public const string table_cells_split = "\uE5C8";
    public const string table_columns_split = "\uE5C9";
    public const string table_config = "\uE661";
    public const string table_of_contents = "\uE61E";
    public const string table_properties = "\uE4DB";
    public const string table_rows_split = "\uE5CA";
    public const string tablet = "\uE17E";
    public const string tablet_smartphone = "\uE50A";
    public const string tablets = "\uE3BE";
    public const string tag = "\uE17F";
    public const string tag_plus = "\uE712";
    public const string tag_x = "\uE713";
    public const string tags = "\uE35C";
    public const string tally_1 = "\uE4D6";
    public const string tally_2 = "\uE4D7";
    public const string tally_3 = "\uE4D8";
    public const string tally_4 = "\uE4D9";
    public const string tally_5 = "\uE4DA";
    public const string tangent = "\uE52E";
    public const string target = "\uE180";
    public const string telescope = "\uE5C5";
    public const string tent = "\uE227";
    public const string tent_tree = "\uE53B";
    public const string terminal = "\uE181";
    public const string terminal_square = "\uE20A";
    public const string test_tube = "\uE405";
    public const string test_tube_2 = "\uE406";
    public const string test_tube_diagonal = "\uE406";
    public const string test_tubes = "\uE407";
    public const string text = "\uE185";
    /// <summary>
    /// The four text_align_* names repeat the align_* values by direction: text_align_center
    /// matches align_center, text_align_end matches align_right, text_align_justify matches
    /// align_justify and text_align_start matches align_left.
    /// </summary>
    public const string text_align_center = "\uE182";
    public const string text_align_end = "\uE183";
    public const string text_align_justify = "\uE184";
    public const string text_align_start = "\uE185";
    public const string text_cursor = "\uE264";
    public const string text_cursor_input = "\uE265";
    public const string text_initial = "\uE605";
    public const string text_quote = "\uE49E";
    public const string text_search = "\uE5AD";
    public const string text_select = "\uE6EA";
    public const string text_selection = "\uE3DE";
    public const string text_wrap = "\uE248";
    public const string theater = "\uE522";
    public const string thermometer = "\uE186";
    public const string thermometer_snowflake = "\uE187";
    public const string thermometer_sun = "\uE188";
    public const string thumbs_down = "\uE189";
    public const string thumbs_up = "\uE18A";
    public const string ticket = "\uE20F";
    public const string ticket_check = "\uE5AE";
    public const string ticket_minus = "\uE5AF";
    public const string ticket_percent = "\uE5B0";
    public const string ticket_plus = "\uE5B1";
    public const string ticket_slash = "\uE5B2";
    public const string ticket_x = "\uE5B3";
    public const string tickets = "\uE622";
    public const string tickets_plane = "\uE623";
    public const string timeline = "\uE6EC";
    public const string timer = "\uE1E0";
    public const string timer_off = "\uE249";
    public const string timer_reset = "\uE236";
    public const string toggle_left = "\uE18B";
    public const string toggle_right = "\uE18C";
    public const string toilet = "\uE635";
    public const string tool_case = "\uE67D";
    public const string toolbox = "\uE6B0";
    public const string tornado = "\uE218";
    public const string torus = "\uE52F";
    public const string touchpad = "\uE449";
    public const string touchpad_off = "\uE44A";
    public const string towel_rack = "\uE6C7";
    public const string tower_control = "\uE3BC";
    public const string toy_brick = "\uE347";
    public const string tractor = "\uE504";
    public const string traffic_cone = "\uE505";
    public const string train = "\uE2A9";
    public const string train_front = "\uE506";
    public const string train_front_tunnel = "\uE507";
    public const string train_track = "\uE508";
    public const string tram_front = "\uE2A9";
    public const string transgender = "\uE644";
    public const string trash = "\uE18D";
    public const string trash_2 = "\uE18E";
    public const string tree_deciduous = "\uE2F3";
    public const string tree_palm = "\uE281";
    public const string tree_pine = "\uE2F4";
    public const string trees = "\uE2F5";
    public const string trello = "\uE18F";
    public const string trending_down = "\uE190";
    public const string trending_up = "\uE191";
    public const string trending_up_down = "\uE625";
    public const string triangle = "\uE192";
    public const string triangle_alert = "\uE193";
    public const string triangle_dashed = "\uE63D";
    public const string triangle_right = "\uE4ED";
    public const string trophy = "\uE373";
    public const string truck = "\uE194";
    public const string truck_electric = "\uE65F";
    public const string turkish_lira = "\uE680";
    public const string turntable = "\uE68C";
    public const string turtle = "\uE4F9";
    public const string tv = "\uE195";
    public const string tv_2 = "\uE203";
    public const string tv_minimal = "\uE203";
    public const string tv_minimal_play = "\uE5EC";
    public const string twitch = "\uE196";
    public const string twitter = "\uE197";
    public const string type = "\uE198";
    public const string type_outline = "\uE602";
    public const string umbrella = "\uE199";
    public const string umbrella_off = "\uE543";
    public const string underline = "\uE19A";
    public const string undo = "\uE19B";
    public const string undo_2 = "\uE2A1";
    public const string undo_dot = "\uE451";
    public const string unfold_horizontal = "\uE43D";
    public const string unfold_vertical = "\uE43E";
    public const string ungroup = "\uE467";
    public const string university = "\uE3E5";
    public const string unlink = "\uE19C";
    public const string unlink_2 = "\uE19D";
    public const string unlock = "\uE10C";
    public const string unlock_keyhole = "\uE532";
    public const string unplug = "\uE45D";
    public const string upload = "\uE19E";
    public const string upload_cloud = "\uE091";
    public const string usb = "\uE356";
    public const string user = "\uE19F";
    public const string user_2 = "\uE468";
    public const string user_check = "\uE1A0";
    public const string user_check_2 = "\uE469";
    /// <summary>
    /// Same codepoint as circle_user; user_circle_2 on the next line matches circle_user_round.
    /// </summary>
    public const string user_circle = "\uE461";
    public const string user_circle_2 = "\uE462";
    public const string user_cog = "\uE342";
    public const string user_cog_2 = "\uE46A";
    public const string user_key = "\uE6C8";
    public const string user_lock = "\uE660";
    public const string user_minus = "\uE1A1";
    public const string user_minus_2 = "\uE46B";
    public const string user_pen = "\uE5FC";
    public const string user_plus = "\uE1A2";
    public const string user_plus_2 = "\uE46C";
    public const string user_round = "\uE468";
    public const string user_round_arrow_left = "\uE714";
    public const string user_round_check = "\uE469";
    public const string user_round_cog = "\uE46A";
    public const string user_round_key = "\uE6C9";
    public const string user_round_minus = "\uE46B";
    public const string user_round_pen = "\uE5FD";
    public const string user_round_plus = "\uE46C";
    public const string user_round_search = "\uE578";
    public const string user_round_x = "\uE46D";
    public const string user_search = "\uE579";
    public const string user_square = "\uE465";
    public const string user_square_2 = "\uE466";
    public const string user_star = "\uE687";
    public const string user_x = "\uE1A3";
    public const string user_x_2 = "\uE46D";
    public const string users = "\uE1A4";
    public const string users_2 = "\uE46E";
    public const string users_round = "\uE46E";
    public const string utensils = "\uE2F6";
    public const string utensils_crossed = "\uE2F7";
    public const string utility_pole = "\uE3C2";
    public const string van = "\uE6AD";
    public const string variable = "\uE473";
    public const string vault = "\uE58F";
    public const string vector_square = "\uE67C";
    public const string vegan = "\uE39D";
    public const string venetian_mask = "\uE2AA";
    public const string venus = "\uE645";
    public const string venus_and_mars = "\uE646";
    public const string verified = "\uE241";
    public const string vibrate = "\uE223";
    public const string vibrate_off = "\uE29D";
    public const string video = "\uE1A5";
    public const string video_off = "\uE1A6";
    public const string videotape = "\uE4CB";
    public const string view = "\uE1A7";
    public const string voicemail = "\uE1A8";
    public const string volleyball = "\uE62F";
    public const string volume = "\uE1A9";
    public const string volume_1 = "\uE1AA";
    public const string volume_2 = "\uE1AB";
    public const string volume_off = "\uE626";
    public const string volume_x = "\uE1AC";
    public const string vote = "\uE3AD";
    public const string wallet = "\uE204";
    public const string wallet_2 = "\uE4CD";
    public const string wallet_cards = "\uE4CC";
    public const string wallet_minimal = "\uE4CD";
    public const string wallpaper = "\uE44B";
    public const string wand = "\uE246";
    public const string wand_2 = "\uE357";
    public const string wand_sparkles = "\uE357";
    public const string warehouse = "\uE3E6";
    public const string washing_machine = "\uE590";
    public const string watch = "\uE1AD";
    public const string waves = "\uE283";
    public const string waves_arrow_down = "\uE6A9";
    public const string waves_arrow_up = "\uE6AA";
    public const string waves_horizontal = "\uE283";
    public const string waves_ladder = "\uE63B";
    public const string waves_vertical = "\uE6F2";
    public const string waypoints = "\uE542";
    public const string webcam = "\uE205";
    public const string webcam_off = "\uE6FF";
    public const string webhook = "\uE374";
    public const string webhook_off = "\uE5B7";
    public const string weight = "\uE530";
    public const string weight_tilde = "\uE6AE";
    public const string wheat = "\uE39E";
    public const string wheat_off = "\uE39F";
    public const string whole_word = "\uE3DF";
    public const string wifi = "\uE1AE";
    public const string wifi_cog = "\uE674";
    public const string wifi_high = "\uE5F7";
    public const string wifi_low = "\uE5F8";
    public const string wifi_off = "\uE1AF";
    public const string wifi_pen = "\uE663";
    public const string wifi_sync = "\uE681";
    public const string wifi_zero = "\uE5F9";
    public const string wind = "\uE1B0";
    public const string wind_arrow_down = "\uE631";
    public const string wine = "\uE2F8";
    public const string wine_off = "\uE3A0";
    public const string workflow = "\uE425";
    public const string worm = "\uE5DA";
    public const string wrap_text = "\uE248";
    public const string wrench = "\uE1B1";
    public const string wrench_off = "\uE70B";
    public const string x = "\uE1B2";
    public const string x_circle = "\uE084";
    public const string x_line_top = "\uE6CA";
    public const string x_octagon = "\uE128";
    public const string x_square = "\uE175";
    public const string youtube = "\uE1B3";
    public const string zap = "\uE1B4";
    public const string zap_off = "\uE1B5";
    public const string zodiac_aquarius = "\uE6CB";
    public const string zodiac_aries = "\uE6CC";
    public const string zodiac_cancer = "\uE6CD";
    public const string zodiac_capricorn = "\uE6CE";
    public const string zodiac_gemini = "\uE6CF";
    public const string zodiac_leo = "\uE6D0";
    public const string zodiac_libra = "\uE6D1";
    public const string zodiac_ophiuchus = "\uE6D2";
    public const string zodiac_pisces = "\uE6D3";
    public const string zodiac_sagittarius = "\uE6D4";
    public const string zodiac_scorpio = "\uE6D5";
    public const string zodiac_taurus = "\uE6D6";
    public const string zodiac_virgo = "\uE6D7";
    public const string zoom_in = "\uE1B6";
    public const string zoom_out = "\uE1B7";
}
