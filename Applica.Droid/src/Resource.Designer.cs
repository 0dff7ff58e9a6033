#pragma warning disable 1591

namespace Applica.Droid {
	
	
	/// <summary>
	///  Class containing all references to resources in this project.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		
		public partial class String {
			
			// aapt resource value: 0x7f0c0001
			public const int abc_action_bar_home_description = 2131492865;
			
			// aapt resource value: 0x7f0c0002
			public const int abc_action_bar_up_description = 2131492866;
			
			// aapt resource value: 0x7f0c0003
			public const int abc_action_menu_overflow_description = 2131492867;
			
			// aapt resource value: 0x7f0c0004
			public const int abc_action_mode_done = 2131492868;
			
			// aapt resource value: 0x7f0c0005
			public const int abc_activity_chooser_view_see_all = 2131492869;
			
			// aapt resource value: 0x7f0c0006
			public const int abc_activitychooserview_choose_application = 2131492870;
			
			// aapt resource value: 0x7f0c0007
			public const int abc_capital_off = 2131492871;
			
			// aapt resource value: 0x7f0c0008
			public const int abc_capital_on = 2131492872;
			
			// aapt resource value: 0x7f0c0009
			public const int abc_menu_alt_shortcut_label = 2131492873;
			
			// aapt resource value: 0x7f0c000a
			public const int abc_menu_ctrl_shortcut_label = 2131492874;
			
			// aapt resource value: 0x7f0c000b
			public const int abc_menu_delete_shortcut_label = 2131492875;
			
			// aapt resource value: 0x7f0c000c
			public const int abc_menu_enter_shortcut_label = 2131492876;
			
			// aapt resource value: 0x7f0c000d
			public const int abc_menu_function_shortcut_label = 2131492877;
			
			// aapt resource value: 0x7f0c000e
			public const int abc_menu_meta_shortcut_label = 2131492878;
			
			// aapt resource value: 0x7f0c000f
			public const int abc_menu_shift_shortcut_label = 2131492879;
			
			// aapt resource value: 0x7f0c0010
			public const int abc_menu_space_shortcut_label = 2131492880;
			
			// aapt resource value: 0x7f0c0011
			public const int abc_menu_sym_shortcut_label = 2131492881;
			
			// aapt resource value: 0x7f0c0012
			public const int abc_prepend_shortcut_label = 2131492882;
			
			// aapt resource value: 0x7f0c0013
			public const int abc_search_hint = 2131492883;
			
			// aapt resource value: 0x7f0c0014
			public const int abc_searchview_description_clear = 2131492884;
			
			// aapt resource value: 0x7f0c0015
			public const int abc_searchview_description_query = 2131492885;
			
			// aapt resource value: 0x7f0c0016
			public const int abc_searchview_description_search = 2131492886;
			
			// aapt resource value: 0x7f0c0017
			public const int abc_searchview_description_submit = 2131492887;
			
			// aapt resource value: 0x7f0c0018
			public const int abc_searchview_description_voice = 2131492888;
			
			// aapt resource value: 0x7f0c0019
			public const int abc_shareactionprovider_share_with = 2131492889;
			
			// aapt resource value: 0x7f0c001a
			public const int abc_shareactionprovider_share_with_application = 2131492890;
			
			// aapt resource value: 0x7f0c001b
			public const int abc_toolbar_collapse_description = 2131492891;
			
			// aapt resource value: 0x7f0c001c
			public const int appbar_scrolling_view_behavior = 2131492892;
			
			// aapt resource value: 0x7f0c0000
			public const int ApplicationName = 2131492864;
			
			// aapt resource value: 0x7f0c001d
			public const int bottom_sheet_behavior = 2131492893;
			
			// aapt resource value: 0x7f0c001e
			public const int character_counter_content_description = 2131492894;
			
			// aapt resource value: 0x7f0c001f
			public const int character_counter_pattern = 2131492895;
			
			// aapt resource value: 0x7f0c0020
			public const int copy_toast_msg = 2131492896;
			
			// aapt resource value: 0x7f0c0021
			public const int fab_transformation_scrim_behavior = 2131492897;
			
			// aapt resource value: 0x7f0c0022
			public const int fab_transformation_sheet_behavior = 2131492898;
			
			// aapt resource value: 0x7f0c0023
			public const int fallback_menu_item_copy_link = 2131492899;
			
			// aapt resource value: 0x7f0c0024
			public const int fallback_menu_item_open_in_browser = 2131492900;
			
			// aapt resource value: 0x7f0c0025
			public const int fallback_menu_item_share_link = 2131492901;
			
			// aapt resource value: 0x7f0c0026
			public const int hide_bottom_view_on_scroll_behavior = 2131492902;
			
			// aapt resource value: 0x7f0c0027
			public const int mtrl_chip_close_icon_content_description = 2131492903;
			
			// aapt resource value: 0x7f0c0028
			public const int password_toggle_content_description = 2131492904;
			
			// aapt resource value: 0x7f0c0029
			public const int path_password_eye = 2131492905;
			
			// aapt resource value: 0x7f0c002a
			public const int path_password_eye_mask_strike_through = 2131492906;
			
			// aapt resource value: 0x7f0c002b
			public const int path_password_eye_mask_visible = 2131492907;
			
			// aapt resource value: 0x7f0c002c
			public const int path_password_strike_through = 2131492908;
			
			// aapt resource value: 0x7f0c002d
			public const int search_menu_title = 2131492909;
			
			// aapt resource value: 0x7f0c002e
			public const int status_bar_notification_info_overflow = 2131492910;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
