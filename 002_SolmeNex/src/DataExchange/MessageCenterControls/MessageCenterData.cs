/*
 * Defines the named properties of a message stream as one enum. Every member carries two strings:
 * a Description attribute with the text to show, and an EnumValue attribute from Eagle.Core.Utils
 * with a key string. A member's name, label and key are three separate things. They match for the
 * lowercase members and differ for the title-case ones, as with ID, Stream ID and msg_stream_id.
 * No member has an explicit number, so the order of declaration alone fixes each numeric value.
 */
using System.ComponentModel;
using Eagle.Core.Utils;

namespace SolmeNex.DataExchange.MessageCenterControls
{
	/// <summary>
	/// A static class with no fields or methods; it only scopes the nested enum, so callers write
	/// MessageCenterData.MessageStreamProps.
	/// </summary>
	public static class MessageCenterData
	{
		/// <summary>
		/// The 111 members take the values 0 to 110 in declaration order. Inserting, deleting or
		/// reordering a member shifts the number of every later one, so any number already stored
		/// or compared elsewhere would then name a different property. Adding at the end keeps
		/// existing numbers.
		/// </summary>
		public enum MessageStreamProps
		{
			/// <summary>
			/// First member, so it is value 0 and also what default(MessageStreamProps) yields; its
			/// key is description.
			/// </summary>
			[Description("Descriprion"), EnumValue("description")]
			Description,
			/// <summary>
			/// Value 1; labels and keys need not follow the member name, since ID is shown as
			/// Stream ID.
			/// </summary>
			[Description("Stream ID"), EnumValue("msg_stream_id")]
			ID,
			[Description("Title"), EnumValue("msg_stream_title")]
			Title,
			[Description("Delivery Method"), EnumValue("delivery_method")]
			DeliveryMethod,
			[Description("Delivery Format"), EnumValue("delivery_format")]
			DeliveryFormat,
			/// <summary>
			/// Several keys carry a stream_ prefix that the label and member name drop:
			/// stream_direction, stream_parameters, stream_status and the three stream_category_
			/// keys.
			/// </summary>
			[Description("Direction"), EnumValue("stream_direction")]
			Direction,
			[Description("Ruleset Directory"), EnumValue("ruleset_dir")]
			RulesetDir,
			[Description("Ruleset File"), EnumValue("ruleset_file")]
			RulesetFile,
			[Description("Parameters"), EnumValue("stream_parameters")]
			Parameters,
			[Description("Priority"), EnumValue("priority")]
			Priority,
			[Description("Processing Rate"), EnumValue("processing_rate")]
			ProcessingRate,
			[Description("App ID"), EnumValue("app_id")]
			AppID,
			[Description("Split Type"), EnumValue("split_type")]
			SplitType,
			[Description("Split Rule"), EnumValue("split_rule")]
			SplitRule,
			[Description("Instance Name"), EnumValue("instance_name")]
			InstanceName,
			[Description("Schedule Rule"), EnumValue("schedule_rule")]
			ScheduleRule,
			[Description("Validation Rule"), EnumValue("validation_rule")]
			ValidationRule,
			[Description("Status"), EnumValue("stream_status")]
			Status,
			[Description("Interface Type"), EnumValue("interface_type")]
			InterfaceType,
			/// <summary>
			/// Category, CategoryDataSource and CategoryFeedType map to stream_category_1, _2 and
			/// _3. Only the labels and names give these numbered keys a meaning, so a key suffix
			/// must move with its member if either is edited.
			/// </summary>
			[Description("Category"), EnumValue("stream_category_1")]
			Category,
			[Description("Data Source"), EnumValue("stream_category_2")]
			CategoryDataSource,
			[Description("Feed Type"), EnumValue("stream_category_3")]
			CategoryFeedType,
			[Description("Schedule Type"), EnumValue("schedule_type")]
			ScheduleType,
			[Description("Update Source"), EnumValue("update_source")]
			UpdateSource,
			[Description("Update Date"), EnumValue("update_date")]
			UpdateDate,
			[Description("Event Log Level"), EnumValue("event_log_level")]
			EventLogLevel,
			[Description("Failure Tolerance"), EnumValue("failure_tolerance")]
			FailureTolerance,
			/// <summary>
			/// PollingType, value 27, is the last member whose title-case label differs from its
			/// lowercase key.
			/// </summary>
			[Description("Polling Type"), EnumValue("polling_type")]
			PollingType,
			/// <summary>
			/// From delivery_folder, value 28, through defaultproperties, value 109, each member's
			/// name, label and key are the same lowercase text, so the label shown is the raw key
			/// itself.
			/// </summary>
			[Description("delivery_folder"), EnumValue("delivery_folder")]
			delivery_folder,
			[Description("max_concurrently_processing_files"), EnumValue("max_concurrently_processing_files")]
			max_concurrently_processing_files,
			[Description("write_to_file"), EnumValue("write_to_file")]
			write_to_file,
			[Description("maxbatchsize"), EnumValue("maxbatchsize")]
			maxbatchsize,
			[Description("localdeliveryfolder"), EnumValue("localdeliveryfolder")]
			localdeliveryfolder,
			[Description("remotedeliveryfolder"), EnumValue("remotedeliveryfolder")]
			remotedeliveryfolder,
			[Description("remotereplyfolder"), EnumValue("remotereplyfolder")]
			remotereplyfolder,
			[Description("results_folder"), EnumValue("results_folder")]
			results_folder,
			[Description("serverurl"), EnumValue("serverurl")]
			serverurl,
			[Description("username"), EnumValue("username")]
			username,
			[Description("password"), EnumValue("password")]
			password,
			[Description("transfermode"), EnumValue("transfermode")]
			transfermode,
			[Description("deleteprocessedfiles"), EnumValue("deleteprocessedfiles")]
			deleteprocessedfiles,
			[Description("authenticationtype"), EnumValue("authenticationtype")]
			authenticationtype,
			[Description("privatekey"), EnumValue("privatekey")]
			privatekey,
			[Description("privatekeypassword"), EnumValue("privatekeypassword")]
			privatekeypassword,
			[Description("securitymechanism"), EnumValue("securitymechanism")]
			securitymechanism,
			[Description("certificate"), EnumValue("certificate")]
			certificate,
			[Description("cacertificate"), EnumValue("cacertificate")]
			cacertificate,
			[Description("cachedatainfile"), EnumValue("cachedatainfile")]
			cachedatainfile,
			[Description("cipherspec"), EnumValue("cipherspec")]
			cipherspec,
			[Description("bindings"), EnumValue("bindings")]
			bindings,
			[Description("queue"), EnumValue("queue")]
			queue,
			[Description("manager"), EnumValue("manager")]
			manager,
			[Description("channelname"), EnumValue("channelname")]
			channelname,
			[Description("protocol"), EnumValue("protocol")]
			protocol,
			[Description("connectionname"), EnumValue("connectionname")]
			connectionname,
			[Description("ssl"), EnumValue("ssl")]
			ssl,
			[Description("maxbackoutcount"), EnumValue("maxbackoutcount")]
			maxbackoutcount,
			[Description("defaultreplyqueue"), EnumValue("defaultreplyqueue")]
			defaultreplyqueue,
			[Description("replytoqueuename"), EnumValue("replytoqueuename")]
			replytoqueuename,
			[Description("overridereplyqueuename"), EnumValue("overridereplyqueuename")]
			overridereplyqueuename,
			[Description("deleteonread"), EnumValue("deleteonread")]
			deleteonread,
			/// <summary>
			/// A separate member with its own key from messageprocessinglimit further down; the two
			/// are not aliases.
			/// </summary>
			[Description("processinglimit"), EnumValue("processinglimit")]
			processinglimit,
			[Description("sequentialprocessing"), EnumValue("sequentialprocessing")]
			sequentialprocessing,
			[Description("sleeptime"), EnumValue("sleeptime")]
			sleeptime,
			[Description("messageseparator"), EnumValue("messageseparator")]
			messageseparator,
			/// <summary>
			/// The pop3-prefixed keys run together from pop3checkinterval to pop3timeout, and the
			/// smtp-prefixed keys follow them up to smtpto.
			/// </summary>
			[Description("pop3checkinterval"), EnumValue("pop3checkinterval")]
			pop3checkinterval,
			[Description("pop3from"), EnumValue("pop3from")]
			pop3from,
			[Description("pop3fromselection"), EnumValue("pop3fromselection")]
			pop3fromselection,
			[Description("pop3port"), EnumValue("pop3port")]
			pop3port,
			[Description("pop3server"), EnumValue("pop3server")]
			pop3server,
			[Description("pop3subject"), EnumValue("pop3subject")]
			pop3subject,
			[Description("pop3subjectselection"), EnumValue("pop3subjectselection")]
			pop3subjectselection,
			[Description("pop3timeout"), EnumValue("pop3timeout")]
			pop3timeout,
			[Description("smtpaddbcc"), EnumValue("smtpaddbcc")]
			smtpaddbcc,
			[Description("smtpaddcc"), EnumValue("smtpaddcc")]
			smtpaddcc,
			[Description("smtpaddto"), EnumValue("smtpaddto")]
			smtpaddto,
			[Description("smtpfrom"), EnumValue("smtpfrom")]
			smtpfrom,
			[Description("smtpsubj"), EnumValue("smtpsubj")]
			smtpsubj,
			[Description("smtpto"), EnumValue("smtpto")]
			smtpto,
			[Description("sendreplies"), EnumValue("sendreplies")]
			sendreplies,
			[Description("poll_interval"), EnumValue("poll_interval")]
			poll_interval,
			[Description("lock_interval"), EnumValue("lock_interval")]
			lock_interval,
			[Description("url"), EnumValue("url")]
			url,
			[Description("remotestagingfolder"), EnumValue("remotestagingfolder")]
			remotestagingfolder,
			[Description("sql_"), EnumValue("sql_")]
			sql_,
			[Description("dataheader"), EnumValue("dataheader")]
			dataheader,
			/// <summary>
			/// These queue keys pair with topic keys below: queueconnectionfactoryname with
			/// topicconnectionfactoryname, queuename with topicname, and replyqueuename with
			/// replytopicname.
			/// </summary>
			[Description("queueconnectionfactoryname"), EnumValue("queueconnectionfactoryname")]
			queueconnectionfactoryname,
			[Description("queuename"), EnumValue("queuename")]
			queuename,
			[Description("reliableprocessing"), EnumValue("reliableprocessing")]
			reliableprocessing,
			[Description("replyqueuename"), EnumValue("replyqueuename")]
			replyqueuename,
			[Description("messageprocessinglimit"), EnumValue("messageprocessinglimit")]
			messageprocessinglimit,
			[Description("sequentialreading"), EnumValue("sequentialreading")]
			sequentialreading,
			[Description("userid"), EnumValue("userid")]
			userid,
			[Description("userpassword"), EnumValue("userpassword")]
			userpassword,
			[Description("clientid"), EnumValue("clientid")]
			clientid,
			/// <summary>
			/// The six jndi_ keys, jndi_url to jndi_realm, sit together in this block.
			/// </summary>
			[Description("jndi_url"), EnumValue("jndi_url")]
			jndi_url,
			[Description("jndi_authentication"), EnumValue("jndi_authentication")]
			jndi_authentication,
			[Description("jndi_protocol"), EnumValue("jndi_protocol")]
			jndi_protocol,
			[Description("jndi_principal"), EnumValue("jndi_principal")]
			jndi_principal,
			[Description("jndi_credentials"), EnumValue("jndi_credentials")]
			jndi_credentials,
			[Description("jndi_realm"), EnumValue("jndi_realm")]
			jndi_realm,
			[Description("deliverasis"), EnumValue("deliverasis")]
			deliverasis,
			[Description("dataisbinary"), EnumValue("dataisbinary")]
			dataisbinary,
			[Description("maxnumberoffiles"), EnumValue("maxnumberoffiles")]
			maxnumberoffiles,
			[Description("topicconnectionfactoryname"), EnumValue("topicconnectionfactoryname")]
			topicconnectionfactoryname,
			[Description("topicname"), EnumValue("topicname")]
			topicname,
			[Description("messageselector"), EnumValue("messageselector")]
			messageselector,
			[Description("replytopicname"), EnumValue("replytopicname")]
			replytopicname,
			/// <summary>
			/// Mirrors overridereplyqueuename, which is declared earlier next to defaultreplyqueue
			/// and replytoqueuename.
			/// </summary>
			[Description("overridereplytopicname"), EnumValue("overridereplytopicname")]
			overridereplytopicname,
			[Description("defaultproperties"), EnumValue("defaultproperties")]
			defaultproperties,
        	/// <summary>
        	/// The last member, value 110, whose key spd_instance shares no word with its name or
        	/// its Process Instance label; a member added after it takes 111.
        	/// </summary>
        	[Description("Process Instance"), EnumValue("spd_instance")]
			ProcessInstance
		}


	}
}
