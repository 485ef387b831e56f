/*
 * Loads database lookup tables into shared lists and republishes query results as events for
 * listeners. It also keeps the app's translation dictionary, checks data-history and PriorityAPI
 * reachability, works out a robot's type and loads its history, and forwards docking-station and
 * ATE commands. Most paths follow one flow: a DataTable comes from Database_api, is copied into a
 * static list or dictionary, and then goes to listeners through Publish. Database_api is shared,
 * and its Database_initial_catalog is overwritten by whichever method runs last, so methods that
 * use unqualified table names set the catalog immediately before querying. Languages_dictionary is
 * first filled from Settings.Default by Load_default_app_translations, may be replaced from the
 * server, and is then extended or edited by key lookups on English text plus controller name.
 */
namespace Server
{
	using API;
	using Data_History;
	using Events;
	using Newtonsoft.Json;
	using Properties;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.Linq;
	using System.Management;
	using System.Threading;
	using static GlobalVariables;

	public static partial class Manager
	{
		#region Insert Data To Robotools

		/// <summary>
		/// Replaces Robot_user_messages before reading any row, so a failure partway through leaves
		/// a list holding only the rows read so far. Each column must exist, because indexing a
		/// missing column throws and goes straight to the catch.
		/// </summary>
		public static void Insert_robot_user_messages_table_to_list(DataTable data_table)
		{
			Robot_user_messages = new List<GlobalVariables.RobotUserMessageType>();
			try
			{
				foreach (DataRow row in data_table.Rows)
				{
					GlobalVariables.RobotUserMessageType robot_user_message = new GlobalVariables.RobotUserMessageType();

					if (row["Message Type"] != DBNull.Value)
						robot_user_message.Message_type = (GlobalVariables.RobotMessageType)row["Message Type"];
					if (row["Robot Type"] != DBNull.Value)
						robot_user_message.Robot_type = (GlobalVariables.RobotType)row["Robot Type"];
					if (row["Message Id"] != DBNull.Value)
						robot_user_message.Message_id = (int)row["Message Id"];
					if (row["Message"] != DBNull.Value)
						robot_user_message.Message = row["Message"].ToString();

					Robot_user_messages.Add(robot_user_message);
				}
			}
			catch (Exception ex)
			{
				Send_notifications("There is a problem with SQL data.");
				// Clearing this flag makes Get_selected_language return at once until something
				// sets it again.
				Network_connection = false;
				Catch_exception(ex, "Insert_robot_user_messages_table_to_list", 8055, "Insert Robot User Messages");
			}
		}

		/// <summary>
		/// Same pattern as Insert_robot_user_messages_table_to_list: the list is rebuilt from
		/// scratch, both columns must exist, a null cell leaves that field at its default, and any
		/// failure notifies the user and marks the network as down.
		/// </summary>
		public static void Insert_robot_edge_end_reasons_table_to_list(DataTable data_table)
		{
			Robot_edge_end_reasons = new List<GlobalVariables.RobotEdgeEndReasonType>();
			try
			{
				foreach (DataRow row in data_table.Rows)
				{
					GlobalVariables.RobotEdgeEndReasonType robot_edge_end_reason = new GlobalVariables.RobotEdgeEndReasonType();
					if (row["edge end reason id"] != DBNull.Value)
						robot_edge_end_reason.Id = (int)row["edge end reason id"];
					if (row["edge end reason description"] != DBNull.Value)
						robot_edge_end_reason.Edge_end_reason = row["edge end reason description"].ToString();

					Robot_edge_end_reasons.Add(robot_edge_end_reason);
				}
			}
			catch (Exception ex)
			{
				Send_notifications("There is a problem with SQL data.");
				Network_connection = false;
				Catch_exception(ex, "Insert_robot_edge_end_reasons_table_to_list", 8082, "Insert_robot_edge_end_reasons_table_to_list");
			}
		}

		/// <summary>
		/// Tries each entry of Sql_server_dns_list in order and points Database_api at the first
		/// one that passes Check_sql_connection, then reads the current identity of table_name. For
		/// example, with the list [A unreachable, B reachable], Database_api is rebuilt for B and
		/// the loop stops. When no entry answers, the method returns -1 and Database_api keeps its
		/// previous instance.
		/// </summary>
		public static int Sql_get_current_identity(string table_name)
		{
			Remote_sql_server_connection = false;
			foreach (var sql_server_dns in Sql_server_dns_list)
			{
				if (Check_sql_connection(sql_server_dns.Dns_path, sql_server_dns.User_name, sql_server_dns.Password, sql_server_dns.Port))
				{
					Database_api = new SqlAPI(false)
					{
						Database_path = sql_server_dns.Dns_path + sql_server_dns.Port,
						Database_username = sql_server_dns.User_name,
						Database_password = sql_server_dns.Password,
						Database_initial_catalog = Local_sql_server_path.Default_db
					};
					Remote_sql_server_connection = true;
					break;
				}
			}
			// This overrides the Default_db catalog given at construction, so the identity is
			// always read from SW_TESTING. The shared Database_api stays on that catalog until
			// another method changes it.
			Database_api.Database_initial_catalog = "SW_TESTING";
			if (Remote_sql_server_connection)
				return Database_api.Get_current_identity(table_name);
			else
				return -1;
		}

		#endregion Insert Data To Robotools

		#region Robotools

		#region Robotools Settings

		/// <summary>
		/// Every column is optional: a missing column or a null cell leaves that field at its
		/// default. There is no try/catch here, so a cell of the wrong type throws to the caller,
		/// and the list is left with only the rows added before the failure.
		/// </summary>
		public static void Get_mail_configurations(DataTable data_table)
		{
			Mails_configuration = new List<MailConfigurationType>();
			GlobalVariables.MailConfigurationType mail_configuration;
			foreach (DataRow row in data_table.Rows)
			{
				mail_configuration = new GlobalVariables.MailConfigurationType();
				if (data_table.Columns.Contains("Application Type") && row["Application Type"] != DBNull.Value)
					mail_configuration.Application_type = row["Application Type"].ToString();
				if (data_table.Columns.Contains("Feedback Type") && row["Feedback Type"] != DBNull.Value)
					mail_configuration.Feedback_type = (GlobalVariables.MailFeedbackType)row["Feedback Type"];
				if (data_table.Columns.Contains("Source Mail") && row["Source Mail"] != DBNull.Value)
					mail_configuration.Source_mail = row["Source Mail"].ToString();
				if (data_table.Columns.Contains("User Name") && row["User Name"] != DBNull.Value)
					mail_configuration.User_name = row["User Name"].ToString();
				if (data_table.Columns.Contains("Password") && row["Password"] != DBNull.Value)
					mail_configuration.Password = row["Password"].ToString();
				if (data_table.Columns.Contains("Port") && row["Port"] != DBNull.Value)
					mail_configuration.Port = (int)row["Port"];
				if (data_table.Columns.Contains("Smtp") && row["Smtp"] != DBNull.Value)
					mail_configuration.Smtp = row["Smtp"].ToString();
				if (data_table.Columns.Contains("Mail Adresses") && row["Mail Adresses"] != DBNull.Value)
					mail_configuration.Mail_adresses = new List<string>(row["Mail Adresses"].ToString().Split(','));
				if (data_table.Columns.Contains("Max Size") && row["Max Size"] != DBNull.Value)
					mail_configuration.Max_size = (int)row["Max Size"];

				Mails_configuration.Add(mail_configuration);
			}
		}

		/// <summary>
		/// Builds one permission record per row, with each column optional as in
		/// Get_mail_configurations. It then publishes the raw table together with the finished
		/// list, so listeners get both only after every row has been read.
		/// </summary>
		public static void Get_robotools_translate_users(DataTable data_table)
		{
			Robotools_translate_users = new List<GlobalVariables.RobotoolsTranslateUserType>();
			GlobalVariables.RobotoolsTranslateUserType robotools_translate_user;
			foreach (DataRow row in data_table.Rows)
			{
				robotools_translate_user = new GlobalVariables.RobotoolsTranslateUserType();
				if (data_table.Columns.Contains("User Name") && row["User Name"] != DBNull.Value)
					robotools_translate_user.User_name = row["User Name"].ToString();
				if (data_table.Columns.Contains("Password") && row["Password"] != DBNull.Value)
					robotools_translate_user.Password = row["Password"].ToString();
				if (data_table.Columns.Contains("Active") && row["Active"] != DBNull.Value)
					robotools_translate_user.Active = (bool)row["Active"];
				if (data_table.Columns.Contains("Translate Tab") && row["Translate Tab"] != DBNull.Value)
					robotools_translate_user.Translate_tab = (bool)row["Translate Tab"];
				if (data_table.Columns.Contains("Version Managemant Tab") && row["Version Managemant Tab"] != DBNull.Value)
					robotools_translate_user.Version_managemant_tab = (bool)row["Version Managemant Tab"];
				if (data_table.Columns.Contains("Admin Managment") && row["Admin Managment"] != DBNull.Value)
					robotools_translate_user.Admin_managment = (bool)row["Admin Managment"];
				if (data_table.Columns.Contains("Admin Name") && row["Admin Name"] != DBNull.Value)
					robotools_translate_user.Admin_name = row["Admin Name"].ToString();
				if (data_table.Columns.Contains("German") && row["German"] != DBNull.Value)
					robotools_translate_user.German = (bool)row["German"];
				if (data_table.Columns.Contains("Danish") && row["Danish"] != DBNull.Value)
					robotools_translate_user.Danish = (bool)row["Danish"];
				if (data_table.Columns.Contains("French") && row["French"] != DBNull.Value)
					robotools_translate_user.French = (bool)row["French"];
				if (data_table.Columns.Contains("Italian") && row["Italian"] != DBNull.Value)
					robotools_translate_user.Italian = (bool)row["Italian"];
				if (data_table.Columns.Contains("Norwegian") && row["Norwegian"] != DBNull.Value)
					robotools_translate_user.Norwegian = (bool)row["Norwegian"];
				if (data_table.Columns.Contains("Swedish") && row["Swedish"] != DBNull.Value)
					robotools_translate_user.Swedish = (bool)row["Swedish"];
				if (data_table.Columns.Contains("Dutch") && row["Dutch"] != DBNull.Value)
					robotools_translate_user.Dutch = (bool)row["Dutch"];
				if (data_table.Columns.Contains("English Validation") && row["English Validation"] != DBNull.Value)
					robotools_translate_user.English_validation = (bool)row["English Validation"];
				if (data_table.Columns.Contains("Language Option") && row["Language Option"] != DBNull.Value)
					robotools_translate_user.Language_option = (bool)row["Language Option"];
				if (data_table.Columns.Contains("Export To Excel") && row["Export To Excel"] != DBNull.Value)
					robotools_translate_user.Export_to_excel = (bool)row["Export To Excel"];
				if (data_table.Columns.Contains("Controller Column") && row["Controller Column"] != DBNull.Value)
					robotools_translate_user.Controller_column = (bool)row["Controller Column"];
				if (data_table.Columns.Contains("Delete Rows") && row["Delete Rows"] != DBNull.Value)
					robotools_translate_user.Delete_rows = (bool)row["Delete Rows"];
				if (data_table.Columns.Contains("First Validation") && row["First Validation"] != DBNull.Value)
					robotools_translate_user.First_validation = (bool)row["First Validation"];

				Robotools_translate_users.Add(robotools_translate_user);
			}
			// The argument position inside LanguageTableEvent tells listeners what the payload is:
			// here, the second and third slots carry the user table and the parsed list.
			Publish(new LanguageTableEvent(null, data_table, Robotools_translate_users));
		}

		#region Languages

		/// <summary>
		/// Selecting the language already in use does nothing. Otherwise the choice is persisted,
		/// translations are reloaded, and listeners are notified only after Languages_dictionary
		/// has been refreshed.
		/// </summary>
		public static void Select_language(GlobalVariables.LanguagesType language)
		{
			if (language == Selected_language) return;

			Selected_language = language;
			Settings.Default.Selected_language = language.GetHashCode();
			Settings.Default.Save();
			Settings.Default.Upgrade();

			// When offline this reload returns early, so listeners redraw with the dictionary
			// already in memory.
			Get_selected_language(language);

			Publish(new SelectedLanguageChangedEvent(language));
		}

		/// <summary>
		/// Load default app translations at startup from file.
		/// </summary>
		public static void Load_default_app_translations()
		{
			// Reading must use the same resolver and formatting that Get_selected_language uses
			// when it writes Traslation_jason; otherwise the stored dictionary with its object
			// keys would not round-trip.
			var setting = new JsonSerializerSettings();
			setting.Formatting = Formatting.Indented;
			setting.ContractResolver = new DictionaryAsArrayResolver();

			string default_languages_string = Settings.Default.Traslation_jason;

			Languages_dictionary = JsonConvert.DeserializeObject<Dictionary<GlobalVariables.TranslationRowType, string>>(default_languages_string, setting);

			// After this line Languages_dictionary is never null, which the key scans in
			// Insert_new_traslations and Update_traslation_data_base depend on.
			if (Languages_dictionary == null) Languages_dictionary = new Dictionary<GlobalVariables.TranslationRowType, string>();
		}

		/// <summary>
		/// Developer sessions never queue new keys. For other users the key is added to
		/// New_translation_keys, and the pause event is set so that a thread waiting on it can
		/// resume.
		/// </summary>
		public static void Add_language_key(GlobalVariables.TranslationRowType translation_row)
		{
			if (User_type != GlobalVariables.UserType.Dev)
			{
				New_translation_keys.Add(translation_row);
				Robot_background_thread_pause_event.Set();
			}
		}

		/// <summary>
		/// Load app translation from server database, and update json file.
		/// </summary>
		public static void Get_selected_language(GlobalVariables.LanguagesType selected_language)
		{
			try
			{
				// Offline, the dictionary loaded from settings stays in use and the stored JSON is
				// not rewritten.
				if (!Network_connection) return;

				Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
				DataTable data_table = Database_api.Send_query("SELECT * FROM Translations", 240);
				// Both the English column and the column named after the selected language must be
				// present; otherwise the dictionary and the stored JSON are left unchanged.
				if (data_table.Columns.Contains("English") && data_table.Columns.Contains(selected_language.ToString()))
				{
					// The old dictionary is dropped before the loop. If a row throws, for example
					// a null Index cell, the catch leaves a partially filled dictionary and the
					// settings are not updated.
					Languages_dictionary = new Dictionary<GlobalVariables.TranslationRowType, string>();

					foreach (DataRow row in data_table.Rows)
					{
						// A DBNull cell turns into an empty string through ToString, so
						// untranslated rows map to "".
						string target = row[selected_language.ToString()].ToString() != string.Empty ? row[selected_language.ToString()].ToString() : "";
						string source = row["English"].ToString();
						string controller_name = row["Controller Name"].ToString();
						// Missing Max Width and Font Size values become -1 rather than throwing.
						double max_width = row["Max Width"] != DBNull.Value ? (double)row["Max Width"] : -1;
						int index = (int)row["Index"];
						string font_weight = row["Font Weight"].ToString();
						string font_family = row["Font Family"].ToString();
						string font_style = row["Font Style"].ToString();
						string font_stretch = row["Font Stretch"].ToString();
						double font_size = row["Font Size"] != DBNull.Value ? (double)row["Font Size"] : -1;
						// Three-state value: null cell gives -1, true gives 1, false gives 0.
						int english_validation = row["English Validation"] != DBNull.Value ? (bool)row["English Validation"] ? 1 : 0 : -1;
						GlobalVariables.TranslationRowType key = new GlobalVariables.TranslationRowType(source, controller_name, max_width, font_weight, font_family, font_style, font_stretch, font_size, index);
						// Keys compare by reference: the row's English text and controller name identify it.
						if (!Languages_dictionary.Keys.Any(k => k.Source_string == source && k.Controller_name == controller_name))
						{
							// The first row wins for each English text and controller pair. Two
							// rows with the same pair keep only the first row's translation.
							Languages_dictionary.Add(key, target);
						}
					}

					// Update_default_app_translations.
					var setting = new JsonSerializerSettings();
					setting.Formatting = Formatting.Indented;
					setting.ContractResolver = new DictionaryAsArrayResolver();

					// The rewritten JSON is what Load_default_app_translations reads on the next
					// start, so the last online load is what the app uses while offline.
					Settings.Default.Traslation_jason = string.Empty;
					Settings.Default.Traslation_jason = JsonConvert.SerializeObject(Languages_dictionary, setting);

					Settings.Default.Save();
					Settings.Default.Upgrade();
				}
			}
			catch (Exception ex)
			{
				Catch_exception(ex, "Get_selected_language", 8322, "Get Translation Table");
			}
		}

		/// <summary>
		/// Adds a new English key to the server's Translations table and to Languages_dictionary,
		/// unless the same English text and controller name are already known. Any exception is
		/// swallowed, and if Add_row throws, the dictionary is left without the key.
		/// </summary>
		public static void Insert_new_traslations(GlobalVariables.TranslationRowType new_translation_key)
		{
			try
			{
				if (Languages_dictionary.Keys.FirstOrDefault(key => key.Source_string == new_translation_key.Source_string && key.Controller_name == new_translation_key.Controller_name) != null)
				{
					return;
				}
				Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
				// Infinite or NaN widths are stored as an empty cell. Unlike
				// Update_traslation_data_base, a width of 0 is written as "0".
				string max_width = (!Double.IsInfinity(new_translation_key.Max_witdh) && !Double.IsNaN(new_translation_key.Max_witdh)) ? new_translation_key.Max_witdh.ToString() : "";
				// Entries 0 and 2 of the column list are English and Controller Name, the same
				// pair used to detect duplicates above.
				Database_api.Add_row("Translations", new string[] { GlobalVariables.LanguagesType.English.ToString(), "Max Width", "Controller Name", "Font Weight", "Font Family", "Font Style", "Font Stretch", "Font Size" },
					new string[] { new_translation_key.Source_string, max_width, new_translation_key.Controller_name, new_translation_key.Font_weight, new_translation_key.Font_family, new_translation_key.Font_style, new_translation_key.Font_stretch, new_translation_key.Font_size.ToString() },
					false, true, new List<int>() { 0, 2 });
				// The empty translation marks the key as known, so a second call with the same
				// text and controller returns at the duplicate check.
				Languages_dictionary.Add(new_translation_key, "");
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// If the english key exists with the same controller, update its traslations control data.
		/// </summary>
		/// <param name="new_translation_key"></param>
		private static void Update_traslation_data_base(GlobalVariables.TranslationRowType new_translation_key)
		{
			// Does nothing when no key with the same English text and controller name exists.
			// Otherwise it rewrites that row's layout data on the server, matched by those two
			// columns, and then swaps the in-memory key. Exceptions are swallowed, so a failed
			// database update leaves the old key in place.
			try
			{
				GlobalVariables.TranslationRowType old_key = Languages_dictionary.Keys.FirstOrDefault(key => key.Source_string == new_translation_key.Source_string && key.Controller_name == new_translation_key.Controller_name);
				if (old_key != null)
				{
					Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
					// Besides infinite and NaN, a zero width is also stored as empty; for example
					// 120.5 is written as its ToString text and 0 as "".
					string max_width = (!Double.IsInfinity(new_translation_key.Max_witdh) && !Double.IsNaN(new_translation_key.Max_witdh) && new_translation_key.Max_witdh != 0) ? new_translation_key.Max_witdh.ToString() : "";
					string[] new_updated_cell = new string[] { GlobalVariables.LanguagesType.English.ToString(), "Max Width", "Controller Name", "Font Weight", "Font Family", "Font Style", "Font Stretch", "Font Size" };
					string[] new_updated_value = new string[] { new_translation_key.Source_string, max_width, new_translation_key.Controller_name, new_translation_key.Font_weight, new_translation_key.Font_family, new_translation_key.Font_style, new_translation_key.Font_stretch, new_translation_key.Font_size.ToString() };
					List<string> update_condition_cell = new List<string> { LanguagesType.English.ToString(), "Controller Name" };
					List<string> update_condition_value = new List<string> { new_translation_key.Source_string, new_translation_key.Controller_name };
					Database_api.Update_row("Translations", new_updated_cell, new_updated_value, update_condition_cell, update_condition_value);
					// The updated key replaces the old one and keeps its translation.
					string translation = Languages_dictionary[old_key];
					// The old key is removed before the new one is added, which keeps exactly one
					// key per English text and controller pair.
					Languages_dictionary.Remove(old_key);
					Languages_dictionary.Add(new_translation_key, translation);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The table name is fully qualified, so the result does not depend on Database_api's
		/// current catalog. columns and condition are appended verbatim, so condition must be empty
		/// or a complete clause such as a WHERE clause.
		/// </summary>
		public static void Get_language_table(string columns = "*", string condition = "")
		{
			DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_ROBOTOOLS].[dbo].[Translations]" + " " + condition);
			Publish(new LanguageTableEvent(data_table, null, null));
		}

		/// <summary>
		/// Same query pattern; the stop reasons table travels in the fourth slot of
		/// LanguageTableEvent.
		/// </summary>
		public static void Get_stop_reasons_table(string columns = "*", string condition = "")
		{
			DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_DATA_GENERAL].[dbo].[Stop Reasons]" + " " + condition);
			Publish(new LanguageTableEvent(null, null, null, data_table));
		}

		/// <summary>
		/// The robot messages table goes in the sixth slot.
		/// </summary>
		public static void Get_robot_messages_table(string columns = "*", string condition = "")
		{
			DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_ROBOTOOLS].[dbo].[Robot Messages]" + " " + condition);
			Publish(new LanguageTableEvent(null, null, null, null, null, data_table));
		}

		/// <summary>
		/// The near-wire-end reasons table goes in the eighth slot.
		/// </summary>
		public static void Get_edge_near_wire_end_reasons_table(string columns = "*", string condition = "")
		{
			DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_DATA_GENERAL].[dbo].[Edge Near Wire End Reasons]" + " " + condition);
			Publish(new LanguageTableEvent(null, null, null, null, null, null, null, data_table));
		}

		/// <summary>
		/// The edge end reasons table goes in the seventh slot.
		/// </summary>
		public static void Get_edge_end_reasons_table(string columns = "*", string condition = "")
		{
			DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_DATA_GENERAL].[dbo].[Edge End Reasons]" + " " + condition);
			Publish(new LanguageTableEvent(null, null, null, null, null, null, data_table));
		}

		/// <summary>
		/// The departure disable reasons table goes in the fifth slot.
		/// </summary>
		public static void Get_departure_disable_reasons_table(string columns = "*", string condition = "")
		{
			DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_DATA_GENERAL].[dbo].[Departure Disable Reasons]" + " " + condition);
			Publish(new LanguageTableEvent(null, null, null, null, data_table));
		}

		/// <summary>
		/// The operation stop states table goes in the ninth slot.
		/// </summary>
		public static void Get_operation_stop_states_table(string columns = "*", string condition = "")
		{
			DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_DATA_GENERAL].[dbo].[Operation Stop States]" + " " + condition);
			Publish(new LanguageTableEvent(null, null, null, null, null, null, null, null, data_table));
		}

		/// <summary>
		/// The operation stop event types table goes in the tenth slot.
		/// </summary>
		public static void Get_operation_stop_event_types_table(string columns = "*", string condition = "")
		{
			DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_DATA_GENERAL].[dbo].[Operation Stop Event Types]" + " " + condition);
			Publish(new LanguageTableEvent(null, null, null, null, null, null, null, null, null, data_table));
		}

		/// <summary>
		/// The table name is not qualified, so the catalog is set first. The result goes in the
		/// first slot of ServerSettingEvent.
		/// </summary>
		public static void Get_software_version_table(string columns = "*", string condition = "")
		{
			Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
			DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [Software Versions Beta]" + " " + condition);
			Publish(new ServerSettingEvent(data_table));
		}

		/// <summary>
		/// Reads the newest rows of one robot type's operation table and publishes them in the
		/// third slot of ServerSettingEvent.
		/// </summary>
		public static void Get_robot_opreation_data_table(string robot_type, string robot_serial, string condition = "", string num_of_result = "10")
		{
			int top_count;
			// Text that is not a number falls back to 10: "25" gives TOP 25, "abc" gives TOP 10.
			if (!int.TryParse(num_of_result, out top_count)) top_count = 10;
			// Doubling "]" keeps the type text inside the bracketed table name; a null type gives
			// the table OperationData_.
			string table_suffix = (robot_type ?? string.Empty).Replace("]", "]]");
			DataTable data_table = Database_api.Send_query("SELECT TOP " + top_count + "  * FROM [SW_ROBOT_OPERATION_DATA].[dbo].[OperationData_" + table_suffix + "] " + condition);
			Publish(new ServerSettingEvent(null, null, data_table));
		}

		public static void Get_robot_opreation_data_per_robot_type_table(string robot_type)
		{
			// Doubling single quotes keeps the type inside the string literal; the result goes in
			// the fourth slot of ServerSettingEvent.
			string robot_type_value = (robot_type ?? string.Empty).Replace("'", "''");
			DataTable data_table = Database_api.Send_query("SELECT * FROM [SW_ROBOT_OPERATION_DATA].[dbo].[Robot Operation Data Per Robot Type]" + " Where [Robot Type] = '" + robot_type_value + "'");
			Publish(new ServerSettingEvent(null, null, null, data_table));
		}

		#endregion Languages

		#endregion Robotools Settings

		#region Data History Connection

		/// <summary>
		/// Sets the catalog, attempts a connection, and logs the outcome. Any exception counts as
		/// no connection.
		/// </summary>
		public static bool Check_history_data_connection()
		{
			try
			{
				Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
				bool result = Database_api.Connect("3", false);
				Add_line_to_log_file("Data History check Connection", result.ToString());
				return result;
			}
			catch (Exception) { return false; }
		}

		#region priority

		/// <summary>
		/// Requests data for a fixed serial number and treats a set of known failure answers in the
		/// first entry as unreachable; any other answer counts as reachable.
		/// </summary>
		public static bool Check_priority_connection()
		{
			try
			{
				List<string> info_list;
				info_list = PriorityAPI.Get_all_robot_data_from_priority("RC1751024068", 3000);
				Add_line_to_log_file("Data History priority Connection", info_list[0]);
				if (info_list[0] == "The operation has timed out")
					return false;
				else
				if (info_list[0].Split('=')[1] == "220")
					return false;
				else
				if (info_list[0].Split('=')[1] == "250")
					return false;
				else
				if (info_list[0] == "The remote name could not be resolved: 'testersmain.vendor.example'")
					return false;
				else
					return true;
			}
			catch (Exception) { return false; }
		}
		#endregion
		#endregion Data History Connection

		#region Robot Info From Priority

		/// <summary>
		/// Check whether priority holds data for the robot serial number.
		/// </summary>
		public static bool Check_robot_serial_vs_priority(string robot_serial_number = null)
		{
			// With no serial number given, the connected robot's serial is used; with no robot
			// connected, the method returns false without querying.
			try
			{
				if (robot_serial_number == null)
				{
					if (Robot_info.Is_connected)
						robot_serial_number = Robot_info.Robot_serial_number;
					else
						return false;
				}
				List<string> info_list;
				info_list = PriorityAPI.Get_all_robot_data_from_priority(robot_serial_number, 3000);
				// A failed request (unresolved name, timeout ...) answers its error text alone.
				if (info_list.Count < 2)
				{
					return false;
				}
				var sync_result = info_list[1];
				// The result is 1 only when the answer differs from all three error texts. For
				// example, "ErrorMsg=No Data Found" gives 0, so the method returns false.
				var result = sync_result != "ErrorMsg=No Data Found" ? sync_result != "ErrorMsg=Parameter input is not valid" ? sync_result != "ErrorMsg=You are not authorized to use this service,please contact Contoso ." ? 1 : 0 : 0 : 0;
				return result != 0;
			}
			catch (Exception) { return false; }
		}

		/// <summary>
		/// Works out a robot's type from the platform entry returned by PriorityAPI and falls back
		/// to the serial number's text. The result starts as None, and any exception returns
		/// whatever has been assigned so far.
		/// </summary>
		public static GlobalVariables.RobotType Check_robot_type_vs_priority(string robot_serial_number = null)
		{
			GlobalVariables.RobotType result = GlobalVariables.RobotType.None;
			try
			{
				if (robot_serial_number == null && Robot_info.Is_connected)
					robot_serial_number = Robot_info.Robot_serial_number;
				List<string> info_list;
				info_list = PriorityAPI.Get_all_robot_data_from_priority(robot_serial_number);
				// Entry 19 is the platform line only when the list has at least 20 entries;
				// shorter answers use the serial-number rules in the else branch.
				if (info_list.Count() > 19)
				{
					switch (info_list[19])
					{
						case "Platform=RS Robot":
							result = GlobalVariables.RobotType.RS_robot;
							break;

						case "Platform=RC Robot":
							result = GlobalVariables.RobotType.RC_robot;
							break;

						case "Platform=RX Robot":
							result = GlobalVariables.RobotType.RX_robot;
							break;

						case "Platform=RK Robot":
							result = GlobalVariables.RobotType.RK_robot;
							break;

						default:
							// This fallback checks substrings only. A serial "S123" with a full
							// answer whose platform is unrecognised stays None, while the same
							// serial with a short answer becomes RS_robot. The checks run in
							// order, so a serial containing both "RS" and "RC" is RS_robot.
							if (robot_serial_number.Contains("RS"))
							{
								result = GlobalVariables.RobotType.RS_robot;
							}
							else if (robot_serial_number.Contains("RC"))
							{
								result = GlobalVariables.RobotType.RC_robot;
							}
							else if (robot_serial_number.Contains("RX"))
							{
								result = GlobalVariables.RobotType.RX_robot;
							}
							else if (robot_serial_number.Contains("RK"))
							{
								result = GlobalVariables.RobotType.RK_robot;
							}
							break;
					}
				}
				else
				{
					// The leading-letter rules apply only here: for example, "C45" with a short
					// answer gives RC_robot.
					if (robot_serial_number.Contains("RS") || robot_serial_number.StartsWith("S"))
					{
						result = GlobalVariables.RobotType.RS_robot;
					}
					else if (robot_serial_number.Contains("RC") || robot_serial_number.StartsWith("C"))
					{
						result = GlobalVariables.RobotType.RC_robot;
					}
					else if (robot_serial_number.Contains("RX") || robot_serial_number.StartsWith("X"))
					{
						result = GlobalVariables.RobotType.RX_robot;
					}
					else if (robot_serial_number.Contains("RK") || robot_serial_number.StartsWith("K"))
					{
						result = GlobalVariables.RobotType.RK_robot;
					}
				}
				Add_line_to_log_file("priority Check Robot type", "robot_serial_number = " + robot_serial_number + ", robot_type = " + result.ToString());
				return result;
			}
			catch (Exception) { return result; }
		}

		#endregion Robot Info From Priority

		#region Robot history

		/// <summary>
		/// Builds the history reader that matches the robot type, loads each data set in a fixed
		/// order, and publishes the filled reader with true. Types without a reader publish an
		/// empty base reader with false. If anything throws, the exception is reported and no event
		/// is published.
		/// </summary>
		public static void Get_history_data(string robot_serial_number, GlobalVariables.RobotType robot_type)
		{
			try
			{
				Add_line_to_log_file("Get_history_data", "robot_serial_number = " + robot_serial_number + ", Robot Type = " + robot_type.ToString());
				DataHistoryAPI data_history;
				switch (robot_type)
				{
					case RobotType.RS_robot:
						data_history = new RsDataHistoryAPI(robot_serial_number);
						break;

					case RobotType.RC_robot:
						data_history = new RcDataHistoryAPI(robot_serial_number);
						break;

					case RobotType.RK_robot:
						data_history = new RkDataHistoryAPI(robot_serial_number);
						break;

					case RobotType.RT_robot:
					case RobotType.None:
					// RX_robot has no case above, so it also ends here.
					default:
						Publish(new RobotHistoryEvent(new DataHistoryAPI(robot_serial_number), false));
						return;
				}
				data_history.Get_departure_disable_reasons();
				Add_line_to_log_file("Get_history_data", "Get_departure_disable_reasons, " + data_history.Departure_disable_reasons.Count);
				data_history.Get_near_wire_end_reasons();
				Add_line_to_log_file("Get_history_data", "Get_near_wire_end_reasons, " + data_history.Near_wire_end_reasons.Count);
				data_history.Get_stop_reasons();
				// The count is read from the shared GlobalVariables.Stop_reasons list rather than
				// from the reader.
				Add_line_to_log_file("Get_history_data", "Get_stop_reasons, " + GlobalVariables.Stop_reasons.Count);
				data_history.Get_zones_area();
				Add_line_to_log_file("Get_history_data", "Get_zones_area, " + data_history.Zones_area.Count);
				// Operations load last, after the reason and zone tables have been read.
				data_history.Get_robot_operations();
				Add_line_to_log_file("Get_history_data", "Finished, " + data_history.History_parameters.Count + " Operations");
				Publish(new RobotHistoryEvent(data_history, true));
			}
			catch (Exception ex) { Catch_exception(ex, "Get_history_data", 8684); }
		}

		#endregion Robot history

		#region Docking Station Manager API

		/// <summary>
		/// The docking station and ATE wrappers share one pattern: without an API instance they
		/// return false, and they publish the device's Response_info only when the call reports
		/// success.
		/// </summary>
		public static bool Get_docking_station_parameters()
		{
			if (Docking_station_api == null) return false;
			bool result = Docking_station_api.Get_docking_station_parameters();
			if (result) Publish(new DeviceResponseEvent(Docking_station_api.Response_info, DeviceType.Docking_station));
			return result;
		}

		public static bool Docking_station_Set_signal_type(DockingStationAPI.WireSignalType wires_signal)
		{
			if (Docking_station_api == null) return false;
			bool result = Docking_station_api.Set_signal_type(wires_signal);
			if (result) Publish(new DeviceResponseEvent(Docking_station_api.Response_info, DeviceType.Docking_station));
			return result;
		}

		#endregion Docking Station Manager API

		#region Ate manager API in Ate testing

		public static bool Set_garden_parameters(AteAPI.GardenType garden_type, AteAPI.GardenLength garden_length, AteAPI.WireThickness wire_thicknes = AteAPI.WireThickness.One_ohm, bool open = true)
		{
			if (Ate_api == null) return false;
			bool result = Ate_api.Ate_config_garden(garden_type, garden_length, wire_thicknes, open);
			if (result) Publish(new DeviceResponseEvent(Ate_api.Response_info, DeviceType.Ate));
			return result;
		}

		/// <summary>
		/// The casts to byte keep only the low eight bits in the default unchecked context, so a
		/// PWM of 300 is sent as 44. The method returns true whenever Ate_api exists and publishes
		/// no response.
		/// </summary>
		public static bool Motor_parameters(AteAPI.MotorDirection Motor_left_direction, AteAPI.MotorDirection motor_right_direction, int Left_pwm, int Right_pwm)
		{
			if (Ate_api == null) return false;

			Ate_api.Drive_motors_enable((byte)Motor_left_direction, (byte)motor_right_direction, (byte)Left_pwm, (byte)Right_pwm);

			return true;
		}

		public static bool Led_state(int bit_map, bool state)
		{
			if (Ate_api == null) return false;
			bool result = Ate_api.Open_leds(bit_map, state);
			if (result) Publish(new DeviceResponseEvent(Ate_api.Response_info, DeviceType.Ate));
			return result;
		}

		public static bool Garden_dirct(bool state)
		{
			if (Ate_api == null) return false;
			bool result = Ate_api.capsize_garden(state);
			if (result) Publish(new DeviceResponseEvent(Ate_api.Response_info, DeviceType.Ate));
			return result;
		}

		public static bool Get_ate_parameter()
		{
			if (Ate_api == null) return false;
			bool result = Ate_api.Get_ate_parameters();
			if (result) Publish(new DeviceResponseEvent(Ate_api.Response_info, DeviceType.Ate));
			return result;
		}

		public static bool Switch_pneumatic_pistons(AteAPI.PneumaticPistons Pneumatic_piston, bool open)
		{
			if (Ate_api == null) return false;
			bool result = Ate_api.Switch_pneumatic_pistons(Pneumatic_piston, open);
			if (result) Publish(new DeviceResponseEvent(Ate_api.Response_info, DeviceType.Ate));
			return result;
		}

		public static bool Switch_high_amper_relay(AteAPI.HighAmperRelays high_amper_relay, bool open)
		{
			if (Ate_api == null) return false;
			bool result = Ate_api.Switch_high_amper_relays(high_amper_relay, open);
			if (result) Publish(new DeviceResponseEvent(Ate_api.Response_info, DeviceType.Ate));
			return result;
		}

		public static bool Switch_output_relay(AteAPI.OutputRealys output_relay, bool open)
		{
			if (Ate_api == null) return false;
			bool result = Ate_api.Switch_high_amper_relays(output_relay, open);
			if (result) Publish(new DeviceResponseEvent(Ate_api.Response_info, DeviceType.Ate));
			return result;
		}

		#endregion Ate manager API in Ate testing

		#endregion Robotools

		#region Private methods

		/// <summary>
		/// Terminate robotools ble javascript process
		/// </summary>
		public static void Kill_ble_java_script_process()
		{
			// Kills every process with this name. If one kill throws, the loop stops and the
			// remaining processes keep running.
			try
			{
				foreach (var process in Process.GetProcessesByName("RobotoolsJavaScriptBle"))
				{
					process.Kill();
				}
			}
			catch (Exception ex) { Catch_exception(ex, "Kill BLE Process Failed", 8822); }
		}

		/// <summary>
		/// Install com0com driver.
		/// </summary>
		public static void Install_com0com_driver()
		{
			// Marks the driver install as in progress, starts watching for device changes, and
			// then runs setupc silently through a hidden cmd.exe to create a virtual port pair
			// between BLE.BLE_FIXED_COMPORT and COM102. If setup fails, the flag is cleared and
			// the error is reported.
			try
			{
				Ble_dongle_driver_install = true;

				Thread thread = new Thread((o) =>
				{
					// The watcher is registered before the installer runs, so device changes
					// caused by the installation reach Install_com0com_event.
					ManagementEventWatcher watcher = new ManagementEventWatcher("Select * from Win32_DeviceChangeEvent");
					watcher.EventArrived += new EventArrivedEventHandler(Install_com0com_event);
					watcher.Start();    // Start listening for events.
				});
				// Not aborted: the thread ends once its watcher has started, and the watcher runs until Install_com0com_event stops it.
				thread.Start();

				Process p = new Process();
				p.StartInfo.FileName = "cmd.exe";
				p.StartInfo.WorkingDirectory = "C:\\\\Contoso_Tools\\\\Robotools\\\\Project\\\\Files\\\\Robotools Ble\\\\com0com";
				p.StartInfo.RedirectStandardInput = true;
				p.StartInfo.RedirectStandardOutput = true;
				p.StartInfo.CreateNoWindow = true;
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				p.Start();

				// The executable path is quoted because it contains a space.
				p.StandardInput.WriteLine("\"C:\\Contoso_Tools\\Robotools\\Project\\Files\\Robotools Ble\\com0com\\setupc.exe\" --silent install PortName=" + BLE.BLE_FIXED_COMPORT + " PortName=COM102");
				p.StandardInput.Flush();
				// Closing standard input lets cmd.exe exit once the command finishes. p.Close only
				// releases this object's handle; it neither waits for the install to end nor stops
				// it.
				p.StandardInput.Close();
				p.Close();
			}
			catch (Exception ex)
			{
				Set_Com0com_driver_install_flag(false);
				Catch_exception(ex, "Install_com0com_driver", 8862);
			}
		}

		#endregion Private methods
	}
}
