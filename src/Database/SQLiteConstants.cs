/*
 * Holds the SQL text behind the offline cache as string.Format templates. Numeric placeholders are
 * left bare, while text placeholders sit inside single quotes, so callers must double any quotes
 * in the text. Five tables each hold one text column of JSON. Records are keyed by id in their own
 * table, and separate tables map records to teams and users.
 */
using System.Linq;

namespace ElroNex.Database
{
    class SQLiteConstants
    {
        public SQLiteConstants()
        {
        }

        //CREATE TABLES TO SAVE TEAMS PANEL, FOLDERS, AND RECORDS, LOGIN INFORMATION, TEMPLATES

        public static readonly string Query_CreateOrgDetailsTable = "create table if not exists org_details_table( details_json text); ";
        public static readonly string Query_CreateOrgTeamsTable = "create table if not exists org_teams_table( teams_json text); ";
        public static readonly string Query_CreateTemplatesTable = "create table if not exists templates_table( templates_json text); ";
        public static readonly string Query_CreateFoldersTable = "create table if not exists folders_table( folders_json text); ";
        public static readonly string Query_CreateLoginInfoTable = "create table if not exists login_info_table( login_json text); ";
        /// <summary>
        /// is_favorite is an integer, and the update code writes it as 1 or 0.
        /// </summary>
        public static readonly string Query_CreateRecordsTable = "create table if not exists records_table( id integer primary key, record_json text,is_favorite integer); ";
        /// <summary>
        /// The composite key rejects a repeated record/team pair, so inserting the same mapping
        /// twice fails.
        /// </summary>
        public static readonly string Query_CreateRecTeamMappingTable = "create table if not exists record_team_mapping_table( record_id integer, team_id integer, primary key(record_id, team_id)); ";
        /// <summary>
        /// Same layout as the team mapping table, but for user ids.
        /// </summary>
        public static readonly string Query_CreateRecUserMappingTable = "create table if not exists record_user_mapping_table( record_id integer, user_id integer, primary key(record_id, user_id)); ";


        //INSERT ORG DETAILS ROW
        public static readonly string Query_InsertOrgDetailsTable = "insert into org_details_table values('{0}'); ";

        //INSERT LOGIN INFO ROW
        public static readonly string Query_InsertLoginInfoTable = "insert into login_info_table values('{0}'); ";

        //INSERT ORG TEAMS ROW
        public static readonly string Query_InsertOrgTeamsTable = "insert into org_teams_table values('{0}'); ";

        //INSERT RECORD AND ITS MAPPINGS
        public static readonly string Query_InsertRecordsTable = "insert into records_table values({0}, '{1}', {2}); ";
        /// <summary>
        /// Both values are integers and are inserted unquoted.
        /// </summary>
        public static readonly string Query_InsertRecTeamMappingTable = "insert into record_team_mapping_table values({0}, {1}); ";
        public static readonly string Query_InsertRecUserMappingTable = "insert into record_user_mapping_table values({0}, {1}); ";

        public static readonly string Query_InsertTemplatesTable = "insert into templates_table values('{0}'); ";
        public static readonly string Query_InsertFoldersTable = "insert into folders_table values('{0}'); ";

        //DELETE DATA
        public static readonly string Query_DeleteOrgDetailsTable = "delete from org_details_table; ";
        public static readonly string Query_DeleteLoginInfoTable = "delete from login_info_table; ";
        public static readonly string Query_DeleteOrgTeamsTable = "delete from org_teams_table; ";

        public static readonly string Query_DeleteRecordsTable = "delete from records_table; ";
        public static readonly string Query_DeleteRecTeamMappingTable = "delete from record_team_mapping_table; ";
        public static readonly string Query_DeleteRecUserMappingTable = "delete from record_user_mapping_table; ";
        public static readonly string Query_DeleteTemplatesTable = "delete from templates_table; ";
        public static readonly string Query_DeleteFoldersTable = "delete from folders_table; ";

        //SELECT DATA FROM TABLES
        public static readonly string Query_SelectOrgDetailsTable = "select details_json from org_details_table;";
        public static readonly string Query_SelectLoginInfoTable = "select login_json from login_info_table;";
        public static readonly string Query_SelectOrgTeamsTable = "select teams_json from org_teams_table;";
        public static readonly string Query_SelectAllRecordsTable = "select record_json from records_table;";
        public static readonly string Query_SelectAllTemplatesTable = "select templates_json from templates_table;";
        public static readonly string Query_SelectAllFoldersTable = "select folders_json from folders_table;";

        /// <summary>
        /// team_id exists only in the mapping table, so the records are found through it.
        /// </summary>
        public static readonly string Query_SelectAllUsersRecordsTable = "select record_json from records_table where id in (select record_id from record_team_mapping_table where team_id={0});";
        /// <summary>
        /// Only the value 1 counts as a favorite.
        /// </summary>
        public static readonly string Query_SelectAllFavoriteRecordsTable = "select record_json from records_table where is_favorite = 1;";
        /// <summary>
        /// Selects the records that appear in the mapping table with any team.
        /// </summary>
        public static readonly string Query_SelectAllSharedRecordsTable = "select record_json from records_table where id in (select record_id from record_team_mapping_table);";


        public static readonly string Query_SelectRecordsTable_WithId = "select record_json from records_table where id = {0};";
        /// <summary>
        /// The text is the same as Query_SelectAllUsersRecordsTable, and it is filled with a team
        /// id.
        /// </summary>
        public static readonly string Query_SelectAllRecordsTable_WithTeamId = "select record_json from records_table where id in (select record_id from record_team_mapping_table where team_id={0});";

        /// <summary>
        /// "insert or replace" replaces the whole row when the id already exists, so is_favorite is
        /// overwritten together with the JSON.
        /// </summary>
        public static readonly string Query_UpdateRecordsTable = "insert or replace into records_table (id, record_json, is_favorite) values({0}, '{1}', {2});";

        public static readonly string Query_DeleteRecordFromRecordsTable = "delete from records_table where id={0}; ";
        /// <summary>
        /// Removes every team mapping of one record id.
        /// </summary>
        public static readonly string Query_DeleteEntriesFromRecordTeamMappingTable = "delete from record_team_mapping_table where record_id={0}; ";
        /// <summary>
        /// Removes every user mapping of one record id.
        /// </summary>
        public static readonly string Query_DeleteEntriesFromRecordUserMappingTable = "delete from record_user_mapping_table where record_id={0}; ";
        /// <summary>
        /// The order is reversed from the other templates: {0} is the flag and {1} is the id.
        /// </summary>
        public static readonly string Query_UpdateFavorite = "update records_table set is_favorite={0} where id = {1};";
    }
}
