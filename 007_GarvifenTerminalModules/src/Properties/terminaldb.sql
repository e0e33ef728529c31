-- Template of the terminal database that TerminalDbLayer.Create() writes (Properties.Resources.terminaldb):
-- the tables and columns the layer's queries use, at structure version 111 (no upgrade step left).

CREATE TABLE [SERVICES_BUTTONS] (
    [button_id] INTEGER PRIMARY KEY,
    [parent_button_id] INTEGER,
    [group_id] INTEGER,
    [name] TEXT,
    [type_id] INTEGER,
    [activated] INTEGER,
    [univarsal_image] TEXT,
    [top_button_image] TEXT,
    [lang_dict_id] INTEGER,
    [button_show_without_childs] BOOLEAN,
    [logo_image] TEXT,
    [normal_image] TEXT,
    [hot_image] TEXT,
    [hash] TEXT
);

CREATE TABLE [LANGUAGES_DICTONARY] (
    [lang_id] INTEGER,
    [value] TEXT,
    [lang_dict_id] INTEGER,
    [serv_id] INTEGER,
    [lang_button_id] INTEGER,
    [lang_serv_id] INTEGER,
    [sub_item] TEXT,
    PRIMARY KEY ([lang_dict_id], [lang_id])
);

CREATE TABLE [SERVICES] (
    [button_id] INTEGER,
    [activated] INTEGER,
    [serv_id] INTEGER PRIMARY KEY,
    [in_technical_brake] INTEGER,
    [serv_name] TEXT,
    [serv_descr] TEXT,
    [pay_min] NUMERIC,
    [pay_max] NUMERIC,
    [online_validation] BOOLEAN,
    [first_bill] INTEGER,
    [group_priority] INTEGER,
    [main_priority] INTEGER,
    [position] INTEGER,
    [currency_id] INTEGER,
    [group_id] INTEGER,
    [prov_id] INTEGER,
    [search_keys] TEXT,
    [integrity_data] BOOLEAN DEFAULT 0,
    [allow_partial_pay] BOOLEAN,
    [pay_max_verified] NUMERIC,
    [verification_allowed] BOOLEAN,
    [need_phone_confirmation] BOOLEAN,
    [max_non_identified_sum] NUMERIC,
    [allow_duplicates_payments] BOOLEAN,
    [validation_timeout] INTEGER,
    [nfc_priority] INTEGER,
    [is_payout_service] BOOLEAN,
    [is_chewed] BOOLEAN,
    [is_excluded_from_cart] BOOLEAN,
    [lang_dict_id] INTEGER,
    [service_category_id] INTEGER,
    [importance] INTEGER,
    [new_priority] INTEGER,
    [service_hash] TEXT,
    [hash] TEXT
);

CREATE TABLE [SERVICE_PARAMS] (
    [varchar_value] TEXT,
    [page_param_name] TEXT,
    [serv_id] INTEGER,
    [page_param_id] INTEGER,
    [parent_page_param_id] INTEGER,
    [page_param_type] INTEGER,
    [number_value] NUMERIC,
    [param_subitem] TEXT
);

CREATE TABLE [COMMISSIONS_EX] (
    [serv_id] INTEGER,
    [pay_method_id] INTEGER,
    [comm_id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [date_from] DATETIME,
    [date_to] DATETIME,
    [time_from] DATETIME,
    [time_to] DATETIME,
    [amount_from] NUMERIC,
    [amount_to] NUMERIC,
    [comm_rate] NUMERIC,
    [comm_sum] NUMERIC,
    [comm_min] NUMERIC,
    [comm_max] NUMERIC,
    [round_left] INTEGER,
    [round_right] INTEGER,
    [round_grain] NUMERIC
);
CREATE UNIQUE INDEX [COMMISSIONS_EX_RULE] ON [COMMISSIONS_EX] ([serv_id], [pay_method_id], ifnull([date_from], ''), ifnull([date_to], ''), ifnull([time_from], ''), ifnull([time_to], ''), ifnull([amount_from], ''), ifnull([amount_to], ''));

CREATE TABLE [SERVICES_SERVICE_BUTTONTS] (
    [button_id] INTEGER,
    [serv_id] INTEGER,
    PRIMARY KEY ([button_id], [serv_id])
);

CREATE TABLE [SERVICE_GROUPS] (
    [group_name] TEXT,
    [group_descr] TEXT,
    [details_for_checking_duplicates] TEXT,
    [group_id] INTEGER PRIMARY KEY,
    [is_hidden] BOOLEAN
);

CREATE TABLE [PROVIDERS] (
    [prov_name] TEXT,
    [prov_descr] TEXT,
    [prov_id] INTEGER PRIMARY KEY
);

CREATE TABLE [CURRENCIES] (
    [currency_name] TEXT,
    [currency_short_name] TEXT,
    [currency_id] INTEGER PRIMARY KEY
);

CREATE TABLE [SERVICE_CATEGORIES] (
    [service_category_id] INTEGER PRIMARY KEY,
    [service_category_name] TEXT,
    [common_service_category_id] INTEGER,
    [fm_payments_count] INTEGER
);

CREATE TABLE [SERVICE_RATES] (
    [payment_count] INTEGER,
    [service_id] INTEGER PRIMARY KEY
);

CREATE TABLE [SERVICES_SERVICE_GROUPS] (
    [serv_id] INTEGER,
    [group_id] INTEGER,
    PRIMARY KEY ([serv_id], [group_id])
);

CREATE TABLE [KIOSK_CONFIG_SETTINGS] (
    [setting_name] TEXT,
    [setting_value] TEXT,
    [change_date] DATETIME,
    [user_id] INTEGER,
    [sent_date] DATETIME,
    [kiosk_config_id] INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE [SERVICES_STATISTIC] (
    [number_of_transitions] INTEGER,
    [service_statistic_id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [serv_statistic_type_id] INTEGER,
    [start_of_statistic_collection] TEXT,
    [serv_id] INTEGER,
    [serv_group_id] INTEGER,
    [button_id] INTEGER,
    [is_multi_context] BOOLEAN,
    [need_to_send] BOOLEAN,
    [last_send_date] DATETIME,
    [number_of_transactions] INTEGER DEFAULT 0
);

CREATE TABLE [SURVEY_QUESTIONS] (
    [survey_question_id] INTEGER PRIMARY KEY,
    [question_text] TEXT,
    [answer_type] INTEGER,
    [answer_method] INTEGER
);

CREATE TABLE [SURVEY_PROFILES] (
    [user_group_profile_id] INTEGER,
    [survey_profile_id] INTEGER PRIMARY KEY,
    [is_only_survey] BOOLEAN
);

CREATE TABLE [SURVEY_PROFILE_QUESTIONS] (
    [survey_question_id] INTEGER,
    [survey_profile_id] INTEGER,
    PRIMARY KEY ([survey_profile_id], [survey_question_id])
);

CREATE TABLE [SURVEY_DATA] (
    [survey_answer_guid] TEXT,
    [survey_question_id] INTEGER,
    [survey_answer_id] INTEGER,
    [answer_data] TEXT,
    [user_id] INTEGER,
    [answer_guid] TEXT,
    [create_date] DATETIME,
    [send_date] DATETIME
);

CREATE TABLE [SURVEY_ANSWERS] (
    [next_question_id] INTEGER,
    [question_id] INTEGER,
    [sort_order] INTEGER,
    [survey_answer_id] INTEGER PRIMARY KEY,
    [answer_text] TEXT,
    [normal_image_id] INTEGER,
    [pressed_image_id] INTEGER
);

CREATE TABLE [RATINGS] (
    [rating_type] INTEGER,
    [data] TEXT,
    [client_data] TEXT,
    [rated_in] DATETIME,
    [rating_id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [time_sent] DATETIME
);

CREATE TABLE [TERMINAL_EVALUATIONS_CONFIG] (
    [rating_type] INTEGER,
    [rating_sub_type] INTEGER,
    [interval_between_clients] INTEGER,
    [interval_by_days] INTEGER,
    [is_enabled] BOOLEAN,
    [config_data] TEXT,
    PRIMARY KEY ([rating_type], [rating_sub_type])
);

CREATE TABLE [TERMINAL_EVALUATION_COUNT] (
    [cient_interval_counter] INTEGER,
    [start_time] DATETIME,
    [rating_type] INTEGER PRIMARY KEY
);

CREATE TABLE [TO_DO_LISTS] (
    [to_do_id] INTEGER PRIMARY KEY,
    [message] TEXT,
    [date_from] DATETIME,
    [date_to] DATETIME,
    [to_do_status_id] INTEGER,
    [user_id] INTEGER,
    [time_sent] DATETIME,
    [updated_at] DATETIME
);

CREATE TABLE [KIOSK_TRAFFIC] (
    [kiosk_traffic_id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [period] DATETIME,
    [value] INTEGER,
    [time_sent] DATETIME
);

CREATE TABLE [KIOSK_UI_RESOURCES_OVERRIDES] (
    [is_enabled] BOOLEAN,
    [time_from] DATETIME,
    [time_to] DATETIME,
    [resource_key] TEXT,
    [multimedia_id] INTEGER,
    [skin_name] TEXT,
    [resource_id] INTEGER PRIMARY KEY AUTOINCREMENT
);
CREATE UNIQUE INDEX [KIOSK_UI_RESOURCES_OVERRIDES_RESOURCE] ON [KIOSK_UI_RESOURCES_OVERRIDES] ([resource_key], ifnull([skin_name], ''), ifnull([time_from], ''), ifnull([time_to], ''));

CREATE TABLE [USERS] (
    [user_login] TEXT,
    [user_pass_servicemenu] TEXT,
    [user_id] INTEGER PRIMARY KEY,
    [user_name] TEXT,
    [user_mail] TEXT,
    [user_group_profile_id] INTEGER,
    [need_to_send_encashment_check_to_email] BOOLEAN,
    [user_role_id] INTEGER
);

CREATE TABLE [CONFIG] (
    [value] TEXT,
    [key] TEXT PRIMARY KEY
);

CREATE TABLE [AdData] (
    [AdDataId] INTEGER PRIMARY KEY,
    [AdId] INTEGER,
    [AdPlace] INTEGER,
    [MultimediaId] INTEGER,
    [AdActionType] INTEGER,
    [AdActionParams] TEXT,
    [AdTime] INTEGER
);

CREATE TABLE [MULTIMEDIA] (
    [multimedia_id] INTEGER PRIMARY KEY,
    [multimedia_type_id] NUMERIC,
    [multimedia_catalog] TEXT,
    [multimedia_md5] TEXT,
    [multimedia_name] TEXT
);

CREATE TABLE [AdServices] (
    [AdId] INTEGER,
    [ServiceId] INTEGER,
    [is_exceptable] BOOLEAN
);

CREATE TABLE [BILL_ACCEPT_INFO] (
    [denomination] NUMERIC PRIMARY KEY,
    [can_accept] BOOLEAN,
    [save_in_payout] BOOLEAN
);

CREATE TABLE [BILLS_RETURN_HISTORY] (
    [denomination] NUMERIC,
    [returned_at] DATETIME,
    [cass_id] INTEGER,
    [pay_id] INTEGER,
    [time_sent] DATETIME,
    [bill_return_id] INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE [CASH_BALANCE_SNAPSHOTS] (
    [cassette_id] INTEGER,
    [db_stacker_amount] NUMERIC,
    [db_payout_amount] NUMERIC,
    [payout_validator_amount] NUMERIC,
    [timestamp] DATETIME,
    [time_sent] DATETIME,
    [id] INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE [DENOMINATION_SNAPSHOTS] (
    [snapshot_id] INTEGER,
    [source] INTEGER,
    [denomination] NUMERIC,
    [quantity] INTEGER
);

CREATE TABLE [PAYMENT_NOTIFICATION] (
    [pay_id] INTEGER,
    [notification_type] INTEGER,
    [content_type] INTEGER,
    [recipient] TEXT,
    [batch_id] INTEGER,
    [time_sent] DATETIME,
    [payment_notification_id] INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE [SERVICE_CARDS] (
    [card_hash] TEXT PRIMARY KEY,
    [approved_at] DATETIME,
    [time_sent] DATETIME,
    [registered_at] DATETIME,
    [registration_id] TEXT,
    [user_id] INTEGER,
    [pin_hash] TEXT,
    [pin_salt] TEXT,
    [is_token] BOOLEAN
);

CREATE TABLE [SECRETS] (
    [value] TEXT,
    [name] TEXT PRIMARY KEY,
    [updated_at] DATETIME
);

CREATE TABLE [CASSETTES] (
    [cass_id] INTEGER PRIMARY KEY,
    [capacity] INTEGER,
    [time_removed] DATETIME,
    [removed_by] INTEGER,
    [is_partial_encashment] BOOLEAN,
    [time_installed] DATETIME DEFAULT CURRENT_TIMESTAMP,
    [time_installed_sent] DATETIME,
    [time_removed_sent] DATETIME
);

CREATE TABLE [CASSETTE_REFILLS] (
    [cass_id] INTEGER,
    [amount] NUMERIC,
    [reg_date] DATETIME,
    [refill_id] INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE [REFILL_BILLS] (
    [refill_id] INTEGER,
    [cass_id] INTEGER,
    [denomination] NUMERIC,
    [count] INTEGER
);

CREATE TABLE [PARTIAL_ENCASHMENTS] (
    [cass_id] INTEGER,
    [time_removed] DATETIME,
    [removed_by] INTEGER,
    [time_removed_sent] DATETIME,
    [partial_encashment_id] INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE [BILLS] (
    [encashment_time] DATETIME,
    [partial_encashment_id] INTEGER,
    [cass_id] INTEGER,
    [payout_id] INTEGER,
    [is_in_payout] BOOLEAN,
    [denomination] NUMERIC,
    [unsuccessful_tries] INTEGER,
    [fake] BOOLEAN,
    [bill_type_id] INTEGER,
    [pay_id] INTEGER,
    [payout_time] DATETIME,
    [bill_id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [time_stacked] DATETIME DEFAULT (STRFTIME('%Y-%m-%d %H:%M:%f', 'NOW')),
    [parent_bill_id] INTEGER
);

CREATE TABLE [PAYOUT_BILLS_MOVE_HISTORY] (
    [cass_id] INTEGER,
    [last_partial_encashment_id] INTEGER,
    [time_send] DATETIME,
    [updated_at] DATETIME,
    [payout_bills_move_history_id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [count] INTEGER,
    [denomination] NUMERIC,
    [move_type_id] INTEGER
);

CREATE TABLE [CERTIFICATES] (
    [cert_type] INTEGER,
    [private_key] TEXT,
    [public_key] TEXT,
    [sn] TEXT,
    [certificate_id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [time_created] DATETIME DEFAULT CURRENT_TIMESTAMP,
    [time_sent] DATETIME
);

CREATE TABLE [KIOSK_DEVICES] (
    [kiosk_dev_id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [dev_model] TEXT,
    [dev_serial] TEXT,
    [dev_description] TEXT,
    [time_removed] DATETIME,
    [extra_params] TEXT,
    [dev_type_id] INTEGER,
    [time_sent] DATETIME,
    [last_interaction_time] DATETIME,
    [time_installed] DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE [DETAILS_DICTIONARY] (
    [uid] INTEGER,
    [priority] INTEGER,
    [show_only_on_full_details] TEXT,
    [key] TEXT PRIMARY KEY
);

CREATE TABLE [BLACKLIST_DETAILS_DICTIONARY] (
    [key] TEXT PRIMARY KEY
);

CREATE TABLE [EVENT_LOG] (
    [event_src_id] INTEGER,
    [event_id] INTEGER,
    [time_occured] DATETIME DEFAULT (STRFTIME('%Y-%m-%d %H:%M:%f', 'NOW')),
    [bin_data] TEXT,
    [time_sent] DATETIME,
    [event_log_id] INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE [KIOSK_PROPERTIES] (
    [value] TEXT,
    [key] TEXT PRIMARY KEY,
    [time_stamp] DATETIME
);

CREATE TABLE [KIOSK_LOCKS] (
    [kiosk_lock_id] INTEGER PRIMARY KEY,
    [kiosk_lock_value] TEXT,
    [serv_id] INTEGER,
    [time_closed] DATETIME,
    [need_send] BOOLEAN DEFAULT 1
);

CREATE TABLE [LANGUAGES] (
    [language] TEXT,
    [lang_id] INTEGER PRIMARY KEY
);

INSERT INTO [LANGUAGES] ([language], [lang_id]) VALUES ('Ukrainian', 1), ('Russian', 2), ('English', 3);

CREATE TABLE [PAYMENT_METHOD_TYPES] (
    [pay_method_id] INTEGER PRIMARY KEY,
    [pay_method_type_id] INTEGER,
    [is_payment_method_verified] BOOLEAN
);

CREATE TABLE [LOG] (
    [date] DATETIME
);

CREATE TABLE [PAYMENTS] (
    [pay_id] INTEGER PRIMARY KEY,
    [time_closed] DATETIME,
    [time_sent] DATETIME,
    [pay_method_id] INTEGER,
    [parent_pay_id] INTEGER,
    [cash_amount] NUMERIC,
    [pay_amount] NUMERIC,
    [comm_amount] NUMERIC,
    [cass_id] INTEGER,
    [serv_id] INTEGER,
    [properties] TEXT,
    [time_opened] DATETIME,
    [ncp_id] INTEGER,
    [comm_id] INTEGER,
    [source_type] INTEGER,
    [utm_tags] TEXT,
    [payment_batch_id] INTEGER,
    [payment_batch_data_id] INTEGER,
    [status_code_id] INTEGER,
    [pay_desc] TEXT
);

CREATE TABLE [PAYMENTS_PARAMS] (
    [pay_id] INTEGER,
    [param_name] TEXT,
    [param_value] TEXT
);

CREATE TABLE [BIGMIR_CURRENCY_RATES] (
    [date] DATETIME,
    [currency_id] INTEGER,
    [currency_short_name] TEXT,
    [cash_buy] NUMERIC,
    [cash_buy_dynamic] NUMERIC,
    [cash_sale] NUMERIC,
    [cash_sale_dynamic] NUMERIC,
    [nbu] NUMERIC,
    [nbu_dynamic] NUMERIC
);

CREATE TABLE [DISPENSER] (
    [cell] INTEGER PRIMARY KEY,
    [dispenser_product_id] INTEGER
);

CREATE TABLE [DISPENSER_PRODUCTS] (
    [value] INTEGER,
    [id] INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE [PAYOUTS] (
    [status_code_id] INTEGER,
    [ncp_id] INTEGER,
    [payout_amount] NUMERIC,
    [dispensed_amount] NUMERIC,
    [payout_id] INTEGER PRIMARY KEY,
    [time_closed] DATETIME,
    [time_opened] DATETIME,
    [time_sent] DATETIME,
    [serv_id] INTEGER,
    [properties] TEXT,
    [cass_id] INTEGER
);

CREATE TABLE [BIGMIR_NEWS] (
    [news_category] TEXT,
    [news_text] TEXT
);

CREATE TABLE [BIGMIR_WEATHER] (
    [date] DATETIME,
    [weather_type_id] INTEGER,
    [weather_type_descr] TEXT,
    [city_name] TEXT,
    [temp_night] INTEGER,
    [temp_day] INTEGER
);

CREATE TABLE [PLAYLIST] (
    [file_name] TEXT,
    [image_display_duration] INTEGER,
    [sort_order] INTEGER,
    [playlist_id] INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE [STATISTIC_TYPES] (
    [statistic_type_id] INTEGER PRIMARY KEY,
    [statistic_author_id] INTEGER,
    [sending_frequency] INTEGER,
    [grouping_period_type] INTEGER,
    [group_by_object_id] INTEGER
);

CREATE TABLE [KIOSK_STATISTICS] (
    [need_to_send] BOOLEAN,
    [last_send_date] DATETIME,
    [statistic_type_id] INTEGER,
    [kiosk_statistic_id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [accounting_date] DATETIME,
    [statistic_object_id] INTEGER,
    [statistic_value] NUMERIC,
    [statistic_count] INTEGER
);

CREATE TABLE [ADDRESSES] (
    [name] TEXT,
    [uri] TEXT,
    [reachable] BOOLEAN,
    [service_type] INTEGER,
    [dns_identity] TEXT,
    [priority] INTEGER,
    [connect_after] INTEGER
);

CREATE TABLE [Ad] (
    [AdId] INTEGER PRIMARY KEY,
    [DateFrom] DATETIME,
    [DateTo] DATETIME,
    [NumberOfShowing] INTEGER,
    [IsActive] BOOLEAN,
    [tags] TEXT
);

CREATE TABLE [CACHED_REQUESTS] (
    [key_vars] TEXT,
    [key] TEXT,
    [out_validate_args] BLOB,
    [serv_id] INTEGER,
    [request_type] INTEGER,
    [curr_language] TEXT,
    [expiration_date] DATETIME
);

INSERT INTO [CONFIG] ([key], [value]) VALUES ('dbVersion', '111');
