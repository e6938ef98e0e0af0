/*
 * Builds a JMeter test plan as an XDocument for sending extract requests over SOAP or REST,
 * through either an HTTP sampler or a Java API client sampler, and returns it without saving it.
 * The one method first gathers conditional variables, each listing candidate values tagged with
 * conditions on RequestType, OutputFormat, RequestMode, Service or SaveResponses, and stores them
 * as one compact JSON string among the user parameters. It then writes the .jmx tree: plan, thread
 * group, a UserParameters element in scope for both samplers, the HTTP sampler with its headers,
 * extractors and assertions, and each sampler's own monitor and saver. Samplers, extractor groups,
 * assertions and savers are all written disabled, and their testnames reappear as ENABLED_*
 * candidate values.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Timers;
using System.Linq;
using System.Diagnostics;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LibGit2Sharp;
using OfficeOpenXml;

namespace RegressionTool {
	public static partial class Utils {
		/// <summary>
		/// The parameters go into the plan as text. Protocol, host, port and authorization become
		/// user parameter values, restPath becomes the REST SERVER_PATH candidate, soapPayload
		/// becomes the SOAP REQUEST_PAYLOAD candidate, and taskId becomes the prefix of
		/// BUSINESS_TASK_ID. Both timeouts are in milliseconds, as JMeter reads them, and are
		/// written with ToString, so the default 60000 becomes the string "60000". No argument is
		/// checked or validated here.
		/// </summary>
		public static XDocument GenerateJMeterPerformanceExtractMultiDefinition(string protocol, string host, string port, string authorization, string restPath, string soapPayload, string taskId, int connectTimeout = 60000, int responseTimeout = 60000) {
			// Collects one JSON object per conditional variable, in the order they are added. Each
			// call below passes a variable name and a list of candidates. Every candidate is a
			// value plus a dictionary of condition name/value pairs. Several candidates may share
			// a value, so one value can cover two different condition sets.
			JArray conditionalVariables = new JArray();
			
			// Process correlation id
			JObject processMessageId = generateConditionalVariableObject("PROCESS_CORRELATION_ID", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>("$ProcessCorrelationID", new Dictionary<string, string>())
			});
			// The process correlation id has a single candidate with an empty condition
			// dictionary, so no RequestType, Service or mode is attached to it.
			conditionalVariables.Add(processMessageId);

			// Format-specific options, without sync mode
			JObject outputFormat = generateConditionalVariableObject("OUTPUT_FORMAT", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>("WelriLor", new Dictionary<string, string> {
						{"RequestType", "SOAP"},
						{"OutputFormat", "WelriLor"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("WelriLor", new Dictionary<string, string> {
						{"RequestType", "SOAP"},
						{"OutputFormat", "XML"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("welrilor", new Dictionary<string, string> {
						{"RequestType", "REST"},
						{"OutputFormat", "WelriLor"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("welrilor", new Dictionary<string, string> {
						{"RequestType", "REST"},
						{"OutputFormat", "XML"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("EagleJSON", new Dictionary<string, string> {
						{"RequestType", "SOAP"},
						{"OutputFormat", "EagleJSON"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("JSON", new Dictionary<string, string> {
						{"RequestType", "SOAP"},
						{"OutputFormat", "JSON"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("json", new Dictionary<string, string> {
						{"RequestType", "REST"},
						{"OutputFormat", "JSON"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("CSV", new Dictionary<string, string> {
						{"OutputFormat", "CSV"}
					})
			});
			// OUTPUT_FORMAT pairs each value with RequestType and OutputFormat. SOAP uses the
			// capitalised WelriLor for both the WelriLor and XML formats, and REST uses the
			// lower-case welrilor for the same two. For example, RequestType REST with
			// OutputFormat XML yields welrilor. The CSV candidate carries only an OutputFormat
			// condition, so it is not tied to either request type. No REST candidate exists for
			// EagleJSON.
			conditionalVariables.Add(outputFormat);

			// Sync mode
			JObject IS_SYNC = generateConditionalVariableObject("IS_SYNC", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>("Y", new Dictionary<string, string> {
						{"RequestMode", "Sync via JMeter HTTP Sampler"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("Y", new Dictionary<string, string> {
						{"RequestMode", "Sync via WelriLor API Client"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("N", new Dictionary<string, string> {
						{"RequestMode", "Async via WelriLor API Client"}
					})
			});
			// IS_SYNC reduces the three RequestMode labels to a flag: both sync modes give Y, and
			// the async API client mode gives N. The same three labels are spelled identically in
			// SYNCHRONOUS_EXECUTION, ENABLED_SAMPLER_NAME and ENABLED_RESPONSE_SAVER_NAME, so a
			// change to one label must be made in all of them.
			conditionalVariables.Add(IS_SYNC);

			// Path
			JObject SERVER_PATH = generateConditionalVariableObject("SERVER_PATH", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>("/WelriLorWebService30", new Dictionary<string, string> {
						{"Service", "ExtractService"},
						{"RequestType", "SOAP"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("/WelriLorWebService30", new Dictionary<string, string> {
						{"Service", "EBS"},
					}),
				new KeyValuePair<string, Dictionary<string, string>>("/WelriLorWebService20", new Dictionary<string, string> {
						{"Service", "MessageCenter"},
					}),
				new KeyValuePair<string, Dictionary<string, string>>(restPath, new Dictionary<string, string> {
						{"Service", "ExtractService"},
						{"RequestType", "REST"}
					})
			});
			// SERVER_PATH depends on Service and, for ExtractService, also on RequestType. SOAP
			// extract requests get /WelriLorWebService30, and REST extract requests get the
			// caller's restPath. EBS shares /WelriLorWebService30 and MessageCenter uses
			// /WelriLorWebService20, both without a RequestType condition.
			conditionalVariables.Add(SERVER_PATH);

			// Method
			JObject REQUEST_METHOD = generateConditionalVariableObject("REQUEST_METHOD", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>("POST", new Dictionary<string, string> {
						{"RequestType", "SOAP"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("GET", new Dictionary<string, string> {
						{"RequestType", "REST"}
					})
			});
			// REQUEST_METHOD is POST for SOAP and GET for REST. Every candidate carries a
			// RequestType condition.
			conditionalVariables.Add(REQUEST_METHOD);

			// Payload
			JObject REQUEST_PAYLOAD = generateConditionalVariableObject("REQUEST_PAYLOAD", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>(string.Empty, new Dictionary<string, string> { { "RequestType", "REST" }}),
				new KeyValuePair<string, Dictionary<string, string>>(soapPayload, new Dictionary<string, string> { { "RequestType", "SOAP" } })
			});
			// REQUEST_PAYLOAD is empty for REST, matching the GET method above, and is the
			// caller's soapPayload for SOAP. The HTTP sampler sends this variable as its raw body,
			// and the Java sampler receives it as its PAYLOAD argument.
			conditionalVariables.Add(REQUEST_PAYLOAD);
			
			// Stream name
			JObject CM_STREAM_NAME = generateConditionalVariableObject("CM_STREAM_NAME", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>("welrilor-2-0_default_out_extract_service", new Dictionary<string, string> {
						{"Service", "ExtractService"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("eagle_default_ruleservice", new Dictionary<string, string> {
						{"Service", "EBS"},
					}),
				new KeyValuePair<string, Dictionary<string, string>>("welrilor-2-0_default_cm_control_message", new Dictionary<string, string> {
						{"Service", "MessageCenter"}
					})
			});
			// CM_STREAM_NAME picks one stream per Service. It shares its ExtractService and EBS
			// values with STREAM_NAME below and differs only for MessageCenter.
			conditionalVariables.Add(CM_STREAM_NAME);

			// Stream name
			JObject STREAM_NAME = generateConditionalVariableObject("STREAM_NAME", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>("welrilor-2-0_default_out_extract_service", new Dictionary<string, string> {
						{"Service", "ExtractService"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("eagle_default_ruleservice", new Dictionary<string, string> {
						{"Service", "EBS"},
					}),
				new KeyValuePair<string, Dictionary<string, string>>("welrilor-2-0_default_out_q", new Dictionary<string, string> {
						{"Service", "MessageCenter"}
					})
			});
			// STREAM_NAME is chosen by Service alone. For MessageCenter it takes the _out_q stream
			// rather than the control message stream that CM_STREAM_NAME lists.
			conditionalVariables.Add(STREAM_NAME);
			
			// SOAP Action
			JObject SOAP_ACTION = generateConditionalVariableObject("SOAP_ACTION", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>(string.Empty, new Dictionary<string, string> { { "RequestType", "REST" } }),
				new KeyValuePair<string, Dictionary<string, string>>("/WelriLorWebService/RunTaskRequestSync", new Dictionary<string, string> { { "RequestType", "SOAP" } })
			});
			// SOAP_ACTION is empty for REST and the RunTaskRequestSync action for SOAP. It feeds
			// the SOAPAction header, so that header holds an empty value on REST requests.
			conditionalVariables.Add(SOAP_ACTION);

			// Content Type
			JObject CONTENT_TYPE = generateConditionalVariableObject("CONTENT_TYPE", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>("application/json", new Dictionary<string, string> { { "RequestType", "REST" } }),
				new KeyValuePair<string, Dictionary<string, string>>("text/xml;charset=utf-8", new Dictionary<string, string> { { "RequestType", "SOAP" } })
			});
			// CONTENT_TYPE is application/json for REST and UTF-8 text/xml for SOAP, and it feeds
			// the Content-Type header of the HTTP sampler.
			conditionalVariables.Add(CONTENT_TYPE);

			// Synchronous Execution flag
			JObject SYNCHRONOUS_EXECUTION = generateConditionalVariableObject("SYNCHRONOUS_EXECUTION", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>("yes", new Dictionary<string, string> {
						{"RequestMode", "Sync via JMeter HTTP Sampler"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("yes", new Dictionary<string, string> {
						{"RequestMode", "Sync via WelriLor API Client"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("no", new Dictionary<string, string> {
						{"RequestMode", "Async via WelriLor API Client"}
					})
			});
			// SYNCHRONOUS_EXECUTION mirrors IS_SYNC for the same three RequestMode labels, but
			// uses yes/no instead of Y/N.
			conditionalVariables.Add(SYNCHRONOUS_EXECUTION);

			// Save Responses flag
			JObject SAVE_RESPONSES = generateConditionalVariableObject("SAVE_RESPONSES", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>("Y", new Dictionary<string, string> {
						{"SaveResponses", "Y"}
					})
			});
			// SAVE_RESPONSES has a single candidate, Y, tied to SaveResponses Y. No candidate
			// lists any other SaveResponses value. The Java sampler receives this variable as its
			// SAVE_RESPONSE argument.
			conditionalVariables.Add(SAVE_RESPONSES);

			// Sampler to enable
			JObject ENABLED_SAMPLER_NAME = generateConditionalVariableObject("ENABLED_SAMPLER_NAME", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>("HTTPSampler", new Dictionary<string, string> {
						{"RequestMode", "Sync via JMeter HTTP Sampler"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("WelriLorApiClientSampler", new Dictionary<string, string> {
						{"RequestMode", "Sync via WelriLor API Client"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("WelriLorApiClientSampler", new Dictionary<string, string> {
						{"RequestMode", "Async via WelriLor API Client"}
					})
			});
			// ENABLED_SAMPLER_NAME maps RequestMode to a sampler: HTTPSampler for the JMeter HTTP
			// mode and WelriLorApiClientSampler for both API client modes. These strings equal the
			// testname attributes of the two samplers written below, and both samplers are
			// disabled in the XML. Renaming a sampler therefore means changing its value here too.
			conditionalVariables.Add(ENABLED_SAMPLER_NAME);

			// Asserion to enable
			JObject ENABLED_ASSERTION_NAME = generateConditionalVariableObject("ENABLED_ASSERTION_NAME", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>("EJM_SOAP_ASSERTION", new Dictionary<string, string> {
						{"RequestMode", "Sync via JMeter HTTP Sampler"},
						{"RequestType", "SOAP"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("EJM_REST_XML_ASSERTION", new Dictionary<string, string> {
						{"RequestMode", "Sync via JMeter HTTP Sampler"},
						{"RequestType", "REST"},
						{"OutputFormat", "WelriLor"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("EJM_REST_XML_ASSERTION", new Dictionary<string, string> {
						{"RequestMode", "Sync via JMeter HTTP Sampler"},
						{"RequestType", "REST"},
						{"OutputFormat", "XML"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("EJM_REST_JSON_ASSERTION", new Dictionary<string, string> {
						{"RequestMode", "Sync via JMeter HTTP Sampler"},
						{"RequestType", "REST"},
						{"OutputFormat", "JSON"}
					})
			});
			// ENABLED_ASSERTION_NAME has candidates only for the HTTP sampler mode. Each value
			// equals the testname shared by one extractor-and-assertion group below. For example,
			// HTTP sampler mode with RequestType REST and OutputFormat JSON selects
			// EJM_REST_JSON_ASSERTION. SOAP selects EJM_SOAP_ASSERTION whatever the output format.
			// No candidate lists REST with CSV or either API client mode.
			conditionalVariables.Add(ENABLED_ASSERTION_NAME);

			// ResponseSaver to enable
			JObject ENABLED_RESPONSE_SAVER_NAME = generateConditionalVariableObject("ENABLED_RESPONSE_SAVER_NAME", new List<KeyValuePair<string, Dictionary<string, string>>> {
				new KeyValuePair<string, Dictionary<string, string>>("HTTPSamplerResponseSaver", new Dictionary<string, string> {
						{"SaveResponses", "Y"},
						{"RequestMode", "Sync via JMeter HTTP Sampler"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("WelriLorApiClientSamplerResponseSaver", new Dictionary<string, string> {
						{"SaveResponses", "Y"},
						{"RequestMode", "Sync via WelriLor API Client"}
					}),
				new KeyValuePair<string, Dictionary<string, string>>("WelriLorApiClientSamplerResponseSaver", new Dictionary<string, string> {
						{"SaveResponses", "Y"},
						{"RequestMode", "Async via WelriLor API Client"}
					})
			});
			// ENABLED_RESPONSE_SAVER_NAME requires SaveResponses Y together with a RequestMode.
			// Its values equal the testnames of the two ResultSaver elements, one under each
			// sampler; both API client modes name the saver under the Java sampler.
			conditionalVariables.Add(ENABLED_RESPONSE_SAVER_NAME);

			// Builds the ordered user parameter list. The list is enumerated twice below, once for
			// names and once for values, so the Nth name pairs with the Nth value only because
			// both passes follow this order. The conditional variables go in as one compact JSON
			// string. Every conditional variable name also appears here with an empty value, and
			// this method never fills those values itself.
			List<KeyValuePair<string, string>> variables = new List<KeyValuePair<string, string>> {
				new KeyValuePair<string, string>("CONDITIONAL_VARIABLES", conditionalVariables.ToString(Newtonsoft.Json.Formatting.None)),
				new KeyValuePair<string, string>("SERVER_PROTOCOL", protocol),
				new KeyValuePair<string, string>("SERVER_ADDRESS", host),
				new KeyValuePair<string, string>("SERVER_PORT", port),
				new KeyValuePair<string, string>("AUTHORIZATION", authorization),
				new KeyValuePair<string, string>("CONNECT_TIMEOUT", connectTimeout.ToString()),
				new KeyValuePair<string, string>("READ_TIMEOUT", responseTimeout.ToString()),
				new KeyValuePair<string, string>("CORRELATION_ID", "${__BeanShell(UUID.randomUUID().toString().substring(0\\,20))}-${__BeanShell(vars.getIteration();,)}-${__threadNum}"),
				new KeyValuePair<string, string>("BUSINESS_TASK_ID", taskId + "_${__BeanShell(vars.getIteration();,)}_${__threadNum}"),
				new KeyValuePair<string, string>("PROCESS_CORRELATION_ID", string.Empty),
				new KeyValuePair<string, string>("REQUEST_METHOD", string.Empty),
				new KeyValuePair<string, string>("CM_STREAM_NAME", string.Empty),
				new KeyValuePair<string, string>("STREAM_NAME", string.Empty),
				new KeyValuePair<string, string>("SOAP_ACTION", string.Empty),
				new KeyValuePair<string, string>("IS_SYNC", string.Empty),
				new KeyValuePair<string, string>("OUTPUT_FORMAT", string.Empty),
				new KeyValuePair<string, string>("CONTENT_TYPE", string.Empty),
				new KeyValuePair<string, string>("SYNCHRONOUS_EXECUTION", string.Empty),
				new KeyValuePair<string, string>("SAVE_RESPONSES", string.Empty),
				new KeyValuePair<string, string>("ENABLED_SAMPLER_NAME", string.Empty),
				new KeyValuePair<string, string>("ENABLED_ASSERTION_NAME", string.Empty),
				new KeyValuePair<string, string>("ENABLED_RESPONSE_SAVER_NAME", string.Empty),
				new KeyValuePair<string, string>("SERVER_PATH", string.Empty),
				new KeyValuePair<string, string>("REQUEST_PAYLOAD", string.Empty)
			};
			// Assembles the .jmx tree. In this format each test element is followed by a sibling
			// hashTree that holds the element's children, so every element below is paired with a
			// hashTree, left empty when it has no children. Dropping or reordering one hashTree
			// would place every later element under the wrong parent.
			XDocument doc = new XDocument();
			// The root element carries the format and JMeter version attributes that .jmx files
			// are written with.
			XElement jmeterTestPlan = new XElement("jmeterTestPlan",
				new XAttribute("version", "1.2"), new XAttribute("properties", "3.2"), new XAttribute("jmeter", "3.3 r1808647"));
			doc.Add(jmeterTestPlan);

			// The top-level hashTree holds the TestPlan and, after it, the hashTree of the plan's
			// children.
			XElement testPlanHashTree = new XElement("hashTree");
			jmeterTestPlan.Add(testPlanHashTree);
			// The test plan has functional mode and thread-group serialisation turned off and an
			// empty set of plan-level user defined variables. All variables live in the
			// UserParameters element instead.
			XElement testPlan = new XElement("TestPlan",
				new XAttribute("guiclass", "TestPlanGui"),
				new XAttribute("testclass", "TestPlan"),
				new XAttribute("testname", "Performance Extract Test Plan"),
				new XAttribute("enabled", "true"));
			testPlanHashTree.Add(testPlan);
			
			testPlan.Add(new XElement("boolProp",
				new XAttribute("name", "TestPlan.functional_mode"), "false"));
			testPlan.Add(new XElement("boolProp",
				new XAttribute("name", "TestPlan.serialize_threadgroups"), "false"));
			testPlan.Add(new XElement("elementProp",
				new XAttribute("name", "TestPlan.user_defined_variables"),
				new XAttribute("elementType", "Arguments"),
				new XAttribute("guiclass", "ArgumentsPanel"),
				new XAttribute("testclass", "Arguments"),
				new XAttribute("testname", "User Defined Variables"),
				new XAttribute("enabled", "true"),
					new XElement("collectionProp",
					new XAttribute("name", "Arguments.arguments"))
				));
			// The TestPlan's child hashTree receives the single thread group.
			XElement threadGroupHashTree = new XElement("hashTree");
			testPlanHashTree.Add(threadGroupHashTree);
			// The thread group writes its loop count, thread count and ramp time as empty strings
			// and turns the scheduler off. The plan therefore fixes none of these values itself.
			XElement threadGroup = new XElement("ThreadGroup",
				new XAttribute("guiclass", "ThreadGroupGui"),
				new XAttribute("testclass", "ThreadGroup"), new XAttribute("testname", "Number of Users"),
				new XAttribute("enabled", "true"));
			threadGroupHashTree.Add(threadGroup);
			// The loop controller has continue_forever off and the same empty loop count.
			threadGroup.Add(new XElement("elementProp",
					new XAttribute("name", "ThreadGroup.main_controller"),
					new XAttribute("elementType", "LoopController"),
					new XAttribute("guiclass", "LoopControlPanel"),
					new XAttribute("testclass", "LoopController"),
					new XAttribute("testname", "Loop Controller"),
					new XAttribute("enabled", "true"),
				new XElement("boolProp",
						new XAttribute("name", "LoopController.continue_forever"), "false"),
				new XElement("stringProp",
						new XAttribute("name", "LoopController.loops"), string.Empty)
				));
			threadGroup.Add(new XElement("stringProp", new XAttribute("name", "ThreadGroup.num_threads"), string.Empty));
			threadGroup.Add(new XElement("stringProp", new XAttribute("name", "ThreadGroup.ramp_time"), string.Empty));
			threadGroup.Add(new XElement("boolProp",
				new XAttribute("name", "ThreadGroup.scheduler"), "false"));
			// The thread group's children are the UserParameters element and both samplers, placed
			// side by side. This puts the parameters in scope for either sampler.
			XElement requestHashTree = new XElement("hashTree");
			threadGroupHashTree.Add(requestHashTree);

			// UserParameters writes names and values as two parallel collections. Each stringProp
			// gets a fresh Utils.RANDOM.Next() number as its name attribute, so the XML differs
			// between runs. The values collection holds a single column, which every thread uses.
			// As a worked example, on iteration 3 of thread 2, CORRELATION_ID becomes the first 20
			// characters of a random UUID followed by -3-2, and taskId T1 gives BUSINESS_TASK_ID
			// T1_3_2. The escaped comma inside substring keeps JMeter from splitting the
			// __BeanShell arguments there.
			requestHashTree.Add(new XElement("UserParameters",
					new XAttribute("guiclass", "UserParametersGui"),
					new XAttribute("testclass", "UserParameters"),
					new XAttribute("testname", "Identifiers"),
					new XAttribute("enabled", "true"),
					new XElement("collectionProp",
						new XAttribute("name", "UserParameters.names"), variables.Select(variable =>
						new XElement("stringProp",
							new XAttribute("name", Utils.RANDOM.Next().ToString()),
							variable.Key))
					),
					new XElement("collectionProp",
						new XAttribute("name", "UserParameters.thread_values"), new XElement("collectionProp",
						new XAttribute("name", "1980347981"), variables.Select(variable =>
						new XElement("stringProp",
							new XAttribute("name", Utils.RANDOM.Next().ToString()),
							variable.Value)))
					),
						new XElement("boolProp",
						new XAttribute("name", "UserParameters.per_iteration"), "false")
				));
			// This empty hashTree closes the UserParameters element, which has no children.
			requestHashTree.Add(new XElement("hashTree"));
			// The HTTP sampler is written disabled, and its testname HTTPSampler is the
			// ENABLED_SAMPLER_NAME value for the JMeter HTTP mode. Every connection field is a
			// ${...} reference to the user parameters, so this one element serves both SOAP and
			// REST.
			XElement httpSampler = new XElement("HTTPSamplerProxy",
				new XAttribute("guiclass", "HttpTestSampleGui"),
				new XAttribute("testclass", "HTTPSamplerProxy"), new XAttribute("testname", "HTTPSampler"),
				new XAttribute("enabled", "false")
			);
			requestHashTree.Add(httpSampler);
			// postBodyRaw with a single unnamed argument makes REQUEST_PAYLOAD the whole request
			// body rather than a name=value form field. always_encode is off, so the XML payload
			// is not URL-encoded.
			httpSampler.Add(new XElement("boolProp",
				new XAttribute("name", "HTTPSampler.postBodyRaw"), "true"));
			httpSampler.Add(new XElement("elementProp",
				new XAttribute("name", "HTTPsampler.Arguments"),
				new XAttribute("elementType", "Arguments"),
				new XElement("collectionProp",
					new XAttribute("name", "Arguments.arguments"),
					new XElement("elementProp",
						new XAttribute("name", string.Empty),
						new XAttribute("elementType", "HTTPArgument"),
						new XElement("boolProp",
							new XAttribute("name", "HTTPArgument.always_encode"), "false"),
						new XElement("stringProp",
							new XAttribute("name", "Argument.value"), "${REQUEST_PAYLOAD}"),
						new XElement("stringProp",
							new XAttribute("name", "Argument.metadata"), "=")))));
			// Domain, port and protocol come from SERVER_ADDRESS, SERVER_PORT and SERVER_PROTOCOL,
			// which hold the host, port and protocol arguments unchanged.
			httpSampler.Add(new XElement("stringProp",
				new XAttribute("name", "HTTPSampler.domain"), "${SERVER_ADDRESS}"));
			httpSampler.Add(new XElement("stringProp",
				new XAttribute("name", "HTTPSampler.port"), "${SERVER_PORT}"));
			httpSampler.Add(new XElement("stringProp",
				new XAttribute("name", "HTTPSampler.protocol"), "${SERVER_PROTOCOL}"));
			// The path and method resolve through SERVER_PATH and REQUEST_METHOD, which this
			// method leaves empty in the parameter list.
			httpSampler.Add(new XElement("stringProp",
				new XAttribute("name", "HTTPSampler.path"), "${SERVER_PATH}"));
			httpSampler.Add(new XElement("stringProp",
				new XAttribute("name", "HTTPSampler.method"), "${REQUEST_METHOD}"));
			httpSampler.Add(new XElement("stringProp",
				new XAttribute("name", "HTTPSampler.follow_redirects"), "true"));
			httpSampler.Add(new XElement("stringProp",
				new XAttribute("name", "HTTPSampler.auto_redirects"), "false"));
			httpSampler.Add(new XElement("stringProp",
				new XAttribute("name", "HTTPSampler.use_keepalive"), "true"));
			httpSampler.Add(new XElement("stringProp",
				new XAttribute("name", "HTTPSampler.DO_MULTIPART_POST"), "false"));
			// Both timeouts read the millisecond strings built from connectTimeout and
			// responseTimeout.
			httpSampler.Add(new XElement("stringProp",
				new XAttribute("name", "HTTPSampler.connect_timeout"), "${CONNECT_TIMEOUT}"));
			httpSampler.Add(new XElement("stringProp",
				new XAttribute("name", "HTTPSampler.response_timeout"), "${READ_TIMEOUT}"));
			// This hashTree holds the HTTP sampler's children only: headers, extractors,
			// assertions, a monitor and a saver. The Java sampler below gets none of these and
			// receives its values as arguments instead.
			XElement httpHashTree = new XElement("hashTree");
			requestHashTree.Add(httpHashTree);
			// Every header value is a variable reference. On REST requests SOAP_ACTION is empty
			// and CONTENT_TYPE is application/json. x-eagle-correlation-id and RTR_BUSINESSTASKID
			// carry the per-iteration, per-thread identifiers, so concurrent requests carry
			// distinct values.
			Dictionary<string, string> headerManagerHeaders = new Dictionary<string, string> {
				{ "Content-Type", "${CONTENT_TYPE}" },
				{ "SOAPAction", "${SOAP_ACTION}" },
				{ "Authorization", "${AUTHORIZATION}" },
				{ "x-eagle-correlation-id", "${CORRELATION_ID}" },
				{ "RTR_BUSINESSTASKID", "${BUSINESS_TASK_ID}" }
			};
			// Apart from the PerfMon collector, the header manager is the only enabled child of
			// the HTTP sampler. Each header becomes an unnamed Header elementProp with name and
			// value properties.
			httpHashTree.Add(new XElement("HeaderManager",
				new XAttribute("guiclass", "HeaderPanel"),
				new XAttribute("testclass", "HeaderManager"), new XAttribute("testname", "HTTP Header Manager"),
				new XAttribute("enabled", "true"),
				new XElement("collectionProp",
					new XAttribute("name", "HeaderManager.headers"), headerManagerHeaders.Select(header =>
					new XElement("elementProp",
						new XAttribute("name", string.Empty),
						new XAttribute("elementType", "Header"),
						new XElement("stringProp",
							new XAttribute("name", "Header.name"),
							header.Key),
						new XElement("stringProp",
							new XAttribute("name", "Header.value"),
							header.Value)))
				)));
			// This empty hashTree belongs to the header manager. The next five extractors and the
			// BeanShell assertion after them all share the testname EJM_SOAP_ASSERTION, forming
			// one group that matches that ENABLED_ASSERTION_NAME value.
			httpHashTree.Add(new XElement("hashTree"));
			// TSR is set to the literal taskStatusResponse when the body contains it, matched
			// case-sensitively, and to the empty default otherwise. The assertion treats an empty
			// TSR as a missing TSR.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_SOAP_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "TSR"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "(taskStatusResponse)"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$1$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			httpHashTree.Add(new XElement("hashTree"));
			// Fault captures the whole opening tag of an s11:Fault element, attributes included,
			// up to the first >. It is used only to decide whether FaultString is appended to the
			// failure message.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_SOAP_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "Fault"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "(<s11:Fault[^<>]*>)"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$1$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			httpHashTree.Add(new XElement("hashTree"));
			// FaultString takes the text after <faultstring> up to the next tag. An empty
			// faultstring element leaves it empty.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_SOAP_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "FaultString"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "<faultstring>([^<>]*)"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$1$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			httpHashTree.Add(new XElement("hashTree"));
			// Status uses template $2$ because group 1 is the optional eag1: prefix. For
			// <eag1:status>SUCCESS</eag1:status>, group 1 is eag1: and group 2 is SUCCESS. For an
			// unprefixed <status>FAILED</status>, group 2 is FAILED. A status tag with any other
			// prefix does not match.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_SOAP_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "Status"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "<(eag1:)?status>([^<>]*)"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$2$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			httpHashTree.Add(new XElement("hashTree"));
			// Reason reads a description element the same way, with or without the eag1: prefix.
			// It only supplies the detail text of a failure message.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_SOAP_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "Reason"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "<(eag1:)?description>([^<>]*)"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$2$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			// This empty hashTree belongs to the last SOAP extractor. The assertion below reads
			// TSR, Fault, FaultString, Status and Reason.
			httpHashTree.Add(new XElement("hashTree"));
			// The SOAP checks run in order and stop at the first failure: a non-200 code, then a
			// missing TSR, then a Status other than SUCCESS. For example, code 200 with TSR found,
			// Status FAILED and Reason timeout gives the message "Returned TSR status is 'FAILED'.
			// Detailed error: timeout". An empty Status, the extractor default when no status tag
			// matches, also fails and is shown as ''.
			string assertionCode = @"if (ResponseCode == null || !ResponseCode.equals(""200"")) {
	Failure = true;
	FailureMessage = ""Returned response code is "" + ResponseCode + "", expected 200"";
} else if (vars.get(""TSR"") == null || vars.get(""TSR"").isEmpty()) {
	Failure = true;
     FailureMessage = ""Response is not a valid TSR."" + (vars.get(""Fault"") != null && !vars.get(""Fault"").isEmpty() ? "" Fault message: "" + vars.get(""FaultString"") : """");
} else if (vars.get(""Status"") == null || !vars.get(""Status"").equals(""SUCCESS"")) {
        Failure = true;
        FailureMessage = ""Returned TSR status is '"" + vars.get(""Status"") + ""'."" + (vars.get(""Reason"") != null && !vars.get(""Reason"").isEmpty() ? "" Detailed error: "" + vars.get(""Reason"") : """");
}";
			// The SOAP assertion is written disabled and shares the group's testname.
			// resetInterpreter is off, so one BeanShell interpreter is kept across runs of the
			// script.
			httpHashTree.Add(new XElement("BeanShellAssertion",
				new XAttribute("guiclass", "BeanShellAssertionGui"),
				new XAttribute("testclass", "BeanShellAssertion"), new XAttribute("testname", "EJM_SOAP_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "BeanShellAssertion.query"), assertionCode),
			new XElement("stringProp",
				new XAttribute("name", "BeanShellAssertion.filename"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "BeanShellAssertion.parameters"), string.Empty),
			new XElement("boolProp",
				new XAttribute("name", "BeanShellAssertion.resetInterpreter"), "false")));
			// This empty hashTree closes the SOAP assertion. The REST XML group that follows
			// writes the same Status and Reason variable names, but with a broader prefix pattern.
			httpHashTree.Add(new XElement("hashTree"));
			// In the REST XML group, the WelriLor regex accepts any namespace prefix. The JSON
			// extractors here only add detail to the failure message when the body turned out to
			// be JSON.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_REST_XML_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "WelriLor"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "(<([^<>]*:)?WelriLor)"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$1$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			// This empty hashTree belongs to the WelriLor root extractor. For example, a body
			// starting with <ns2:WelriLor> sets WelriLor to <ns2:WelriLor, because group 1
			// includes the < and the prefix.
			httpHashTree.Add(new XElement("hashTree"));
			// JSONStatusItem only records whether a quoted statusItem key appears. This lets an
			// XML request whose response came back as a JSON TSR be reported as such.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_REST_XML_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "JSONStatusItem"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "(\"statusItem\")"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$1$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			httpHashTree.Add(new XElement("hashTree"));
			// JSONStatus takes the first quoted value after a "status" key. In "status" :
			// "FAILED", the pattern skips to the colon, then to the next quote, and captures
			// FAILED.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_REST_XML_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "JSONStatus"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "\"status\"[^:]*:[^\"]*\"([^\"]*)\""),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$1$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			httpHashTree.Add(new XElement("hashTree"));
			// JSONReason reads a "description" value with the same pattern and supplies the
			// failure detail.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_REST_XML_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "JSONReason"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "\"description\"[^:]*:[^\"]*\"([^\"]*)\""),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$1$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			httpHashTree.Add(new XElement("hashTree"));
			// TaskStatusResponse is matched case-sensitively with a capital T, unlike the
			// lower-case taskStatusResponse the SOAP group looks for. When it is empty, the
			// assertion below skips its status check.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_REST_XML_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "TaskStatusResponse"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "(TaskStatusResponse)"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$1$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			httpHashTree.Add(new XElement("hashTree"));
			// Status accepts any namespace prefix here. In <ns3:status>ERROR</ns3:status>, group 1
			// is ns3: and template $2$ yields ERROR.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_REST_XML_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "Status"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "<([^<>]*:)?status>([^<>]*)"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$2$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			httpHashTree.Add(new XElement("hashTree"));
			// Reason reads a description element with any prefix, in the same way as Status.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_REST_XML_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "Reason"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "<([^<>]*:)?description>([^<>]*)"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$2$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			// This empty hashTree precedes the REST XML assertion, which reads WelriLor, the three
			// JSON variables, TaskStatusResponse, Status and Reason.
			httpHashTree.Add(new XElement("hashTree"));
			// An WelriLor root element must be present. A status is checked only when a
			// TaskStatusResponse is also present, so a plain extract document passes without one.
			// Unlike the SOAP check, a missing Status does not fail the sample here.
			assertionCode = @"if (ResponseCode == null || !ResponseCode.equals(""200"")) {
	Failure = true;
	FailureMessage = ""Returned response code is "" + ResponseCode + "", expected 200"";
} else if (vars.get(""WelriLor"") == null || vars.get(""WelriLor"").isEmpty()) {
	Failure = true;
	FailureMessage = ""Response is neither a valid XML TSR nor a valid XML extract."" + (vars.get(""JSONStatusItem"") != null && !vars.get(""JSONStatusItem"").isEmpty() ? "" JSON TSR found with status: "" + vars.get(""JSONStatus"") + "". Detailed error: "" + vars.get(""JSONReason"") : """");
} else if (vars.get(""TaskStatusResponse"") != null && !vars.get(""TaskStatusResponse"").isEmpty() && vars.get(""Status"") != null && !vars.get(""Status"").equals(""SUCCESS"")) {
	Failure = true;
	FailureMessage = ""Returned TSR status is '"" + vars.get(""Status"") + ""'."" + (vars.get(""Reason"") != null && !vars.get(""Reason"").isEmpty() ? "" Detailed error: "" + vars.get(""Reason"") : """");
}";
			// The REST XML assertion is written disabled and is grouped by testname with the six
			// extractors before it.
			httpHashTree.Add(new XElement("BeanShellAssertion",
				new XAttribute("guiclass", "BeanShellAssertionGui"),
				new XAttribute("testclass", "BeanShellAssertion"), new XAttribute("testname", "EJM_REST_XML_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "BeanShellAssertion.query"), assertionCode),
			new XElement("stringProp",
				new XAttribute("name", "BeanShellAssertion.filename"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "BeanShellAssertion.parameters"), string.Empty),
			new XElement("boolProp",
				new XAttribute("name", "BeanShellAssertion.resetInterpreter"), "false")));
			// This empty hashTree opens the REST JSON group below. That group detects a TSR by a
			// statusItem key and an extract by an eagleJSONType key.
			httpHashTree.Add(new XElement("hashTree"));
			// StatusItem marks a JSON TSR. When it is set, the assertion requires Status to be
			// SUCCESS.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_REST_JSON_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "StatusItem"),
				new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "(\"statusItem\")"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$1$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			httpHashTree.Add(new XElement("hashTree"));
			// EagleJSONType marks a JSON extract. It counts only toward the check that the body is
			// recognisable JSON.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_REST_JSON_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "EagleJSONType"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "(\"eagleJSONType\")"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$1$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			httpHashTree.Add(new XElement("hashTree"));
			// Status reuses the JSON status pattern but writes to Status, whereas the XML group
			// wrote it to JSONStatus.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_REST_JSON_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "Status"),
				new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "\"status\"[^:]*:[^\"]*\"([^\"]*)\""),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$1$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			httpHashTree.Add(new XElement("hashTree"));
			// Reason reads the first "description" value, as JSONReason does in the XML group.
			httpHashTree.Add(new XElement("RegexExtractor",
				new XAttribute("guiclass", "RegexExtractorGui"),
				new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "EJM_REST_JSON_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.useHeaders"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.refname"), "Reason"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.regex"), "\"description\"[^:]*:[^\"]*\"([^\"]*)\""),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.template"), "$1$"),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.default"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "RegexExtractor.match_number"), "1")));
			httpHashTree.Add(new XElement("hashTree"));
			// The JSON checks fail on a non-200 code, on a body with neither an eagleJSONType nor
			// a statusItem key, and on a TSR whose Status is not SUCCESS. For example, code 200
			// with an eagleJSONType key and no statusItem passes without any status check. A body
			// with statusItem present and status FAILED fails with the TSR status message.
			assertionCode = @"if (ResponseCode == null || !ResponseCode.equals(""200"")) {
	Failure = true;
	FailureMessage = ""Returned response code is "" + ResponseCode + "", expected 200"";
} else if ((vars.get(""EagleJSONType"") == null || vars.get(""EagleJSONType"").isEmpty()) && (vars.get(""StatusItem"") == null || vars.get(""StatusItem"").isEmpty())) {
	Failure = true;
     FailureMessage = ""Response is neither a valid JSON TSR nor a valid JSON extract."";
} else if (vars.get(""StatusItem"") != null && !vars.get(""StatusItem"").isEmpty() && (vars.get(""Status"") == null || !vars.get(""Status"").equals(""SUCCESS""))) {
        Failure = true;
        FailureMessage = ""Returned TSR status is '"" + vars.get(""Status"") + ""'."" + (vars.get(""Reason"") != null && !vars.get(""Reason"").isEmpty() ? "" Detailed error: "" + vars.get(""Reason"") : """");
}";
			// The REST JSON assertion is written disabled and closes its group.
			httpHashTree.Add(new XElement("BeanShellAssertion",
				new XAttribute("guiclass", "BeanShellAssertionGui"),
				new XAttribute("testclass", "BeanShellAssertion"), new XAttribute("testname", "EJM_REST_JSON_ASSERTION"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "BeanShellAssertion.query"), assertionCode),
			new XElement("stringProp",
				new XAttribute("name", "BeanShellAssertion.filename"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "BeanShellAssertion.parameters"), string.Empty),
			new XElement("boolProp",
				new XAttribute("name", "BeanShellAssertion.resetInterpreter"), "false")));
			// This empty hashTree closes the JSON assertion. The PerfMon collector added next is
			// enabled and sits under the HTTP sampler.
			httpHashTree.Add(new XElement("hashTree"));
			// The PerfMon Metrics Collector from the jp@gc plugin set is enabled, with no output
			// filename, a 1000 ms grouping interval and an empty metricConnections collection. Its
			// saveConfig records timing, codes, assertion messages, thread counts and byte counts,
			// but not response data, sampler data or headers.
			httpHashTree.Add(new XElement("kg.apc.jmeter.perfmon.PerfMonCollector", new XAttribute("guiclass", "kg.apc.jmeter.vizualizers.PerfMonGui"),
				new XAttribute("testclass", "kg.apc.jmeter.perfmon.PerfMonCollector"), new XAttribute("testname", "jp@gc - PerfMon Metrics Collector"),
				new XAttribute("enabled", "true"),
			new XElement("boolProp",
				new XAttribute("name", "ResultCollector.error_logging"), "false"),
			new XElement("objProp",
				new XElement("name", "saveConfig"),
				new XElement("value",
					new XAttribute("class", "SampleSaveConfiguration"),
					new XElement("time", "true"),
					new XElement("latency", "true"),
					new XElement("timestamp", "true"),
					new XElement("success", "true"),
					new XElement("label", "true"),
					new XElement("code", "true"),
					new XElement("message", "true"),
					new XElement("threadName", "true"),
					new XElement("dataType", "true"),
					new XElement("encoding", "false"),
					new XElement("assertions", "true"),
					new XElement("subresults", "true"),
					new XElement("responseData", "false"),
					new XElement("samplerData", "false"),
					new XElement("xml", "false"),
					new XElement("fieldNames", "true"),
					new XElement("responseHeaders", "false"),
					new XElement("requestHeaders", "false"),
					new XElement("responseDataOnError", "false"),
					new XElement("saveAssertionResultsFailureMessage", "true"),
					new XElement("assertionsResultsToSave", "0"),
					new XElement("bytes", "true"),
					new XElement("sentBytes", "true"),
					new XElement("threadCounts", "true"),
					new XElement("idleTime", "true"),
					new XElement("connectTime", "true")
						)),
			new XElement("stringProp",
				new XAttribute("name", "filename"), string.Empty),
			new XElement("longProp",
				new XAttribute("name", "interval_grouping"), "1000"),
			new XElement("boolProp",
				new XAttribute("name", "graph_aggregated"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "include_sample_labels"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "exclude_sample_labels"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "start_offset"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "end_offset"), string.Empty),
			new XElement("boolProp",
				new XAttribute("name", "include_checkbox_state"), "false"),
			new XElement("boolProp",
				new XAttribute("name", "exclude_checkbox_state"), "false"),
			new XElement("collectionProp",
				new XAttribute("name", "metricConnections"), string.Empty)));
			// This empty hashTree belongs to the collector. The ResultSaver after it belongs to
			// the HTTP sampler, and its testname HTTPSamplerResponseSaver matches the
			// ENABLED_RESPONSE_SAVER_NAME value for the HTTP mode.
			httpHashTree.Add(new XElement("hashTree"));
			// The file name prefix is empty and the suffix is skipped. Auto numbering gives each
			// save its own name.
			httpHashTree.Add(new XElement("ResultSaver",
				new XAttribute("guiclass", "ResultSaverGui"),
				new XAttribute("testclass", "ResultSaver"), new XAttribute("testname", "HTTPSamplerResponseSaver"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "FileSaver.filename"), string.Empty),
			new XElement("boolProp",
				new XAttribute("name", "FileSaver.errorsonly"), "false"),
			new XElement("boolProp",
				new XAttribute("name", "FileSaver.skipautonumber"), "false"),
			new XElement("boolProp",
				new XAttribute("name", "FileSaver.skipsuffix"), "true"),
			new XElement("boolProp",
				new XAttribute("name", "FileSaver.successonly"), "false")));
			// This empty hashTree closes the HTTP response saver and, with it, the HTTP sampler's
			// children.
			httpHashTree.Add(new XElement("hashTree"));
			
			// The Java sampler is written disabled, and its testname WelriLorApiClientSampler
			// matches ENABLED_SAMPLER_NAME for both API client modes. Each Argument's value is a
			// ${...} expression, so this sampler sees the same per-thread identifiers, endpoint,
			// authorization and payload as the HTTP path. TIMEOUT takes READ_TIMEOUT, IS_SYNC
			// carries the Y/N flag that separates sync from async, and SAVE_RESPONSE, in the
			// singular, takes SAVE_RESPONSES. The classname property names the Java class that
			// JMeter loads for this sampler.
			requestHashTree.Add(new XElement("JavaSampler",
				new XAttribute("guiclass", "JavaTestSamplerGui"),
				new XAttribute("testclass", "JavaSampler"), new XAttribute("testname", "WelriLorApiClientSampler"),
				new XAttribute("enabled", "false"),
				new XElement("elementProp",
					new XAttribute("name", "arguments"),
					new XAttribute("elementType", "Arguments"),
					new XAttribute("guiclass", "ArgumentsPanel"),
					new XAttribute("testclass", "Arguments"),
					new XAttribute("enabled", "true"),
					new XElement("collectionProp",
						new XAttribute("name", "Arguments.arguments"),
						new XElement("elementProp",
							new XAttribute("name", "CORRELATION_ID"),
							new XAttribute("elementType", "Argument"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.value"), "${CORRELATION_ID}"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.metadata"), "="),
							new XElement("stringProp",
						new XAttribute("name", "Argument.name"), "CORRELATION_ID")),
						new XElement("elementProp",
							new XAttribute("name", "BUSINESS_TASK_ID"),
							new XAttribute("elementType", "Argument"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.value"), "${BUSINESS_TASK_ID}"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.metadata"), "="),
							new XElement("stringProp",
						new XAttribute("name", "Argument.name"), "BUSINESS_TASK_ID")),
						new XElement("elementProp",
							new XAttribute("name", "PROTOCOL"),
							new XAttribute("elementType", "Argument"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.value"), "${SERVER_PROTOCOL}"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.metadata"), "="),
							new XElement("stringProp",
						new XAttribute("name", "Argument.name"), "PROTOCOL")),
						new XElement("elementProp",
							new XAttribute("name", "SERVER"),
							new XAttribute("elementType", "Argument"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.value"), "${SERVER_ADDRESS}"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.metadata"), "="),
							new XElement("stringProp",
						new XAttribute("name", "Argument.name"), "SERVER")),
						new XElement("elementProp",
							new XAttribute("name", "PORT"),
							new XAttribute("elementType", "Argument"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.value"), "${SERVER_PORT}"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.metadata"), "="),
							new XElement("stringProp",
						new XAttribute("name", "Argument.name"), "PORT")),
						new XElement("elementProp",
							new XAttribute("name", "PATH"),
							new XAttribute("elementType", "Argument"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.value"), "${SERVER_PATH}"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.metadata"), "="),
							new XElement("stringProp",
						new XAttribute("name", "Argument.name"), "PATH")),
						new XElement("elementProp",
							new XAttribute("name", "PAYLOAD"),
							new XAttribute("elementType", "Argument"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.value"), "${REQUEST_PAYLOAD}"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.metadata"), "="),
							new XElement("stringProp",
						new XAttribute("name", "Argument.name"), "PAYLOAD")),
						new XElement("elementProp",
							new XAttribute("name", "AUTHORIZATION"),
							new XAttribute("elementType", "Argument"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.value"), "${AUTHORIZATION}"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.metadata"), "="),
							new XElement("stringProp",
						new XAttribute("name", "Argument.name"), "AUTHORIZATION")),
						new XElement("elementProp",
							new XAttribute("name", "TIMEOUT"),
							new XAttribute("elementType", "Argument"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.value"), "${READ_TIMEOUT}"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.metadata"), "="),
							new XElement("stringProp",
						new XAttribute("name", "Argument.name"), "TIMEOUT")),
						new XElement("elementProp",
							new XAttribute("name", "IS_SYNC"),
							new XAttribute("elementType", "Argument"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.value"), "${IS_SYNC}"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.metadata"), "="),
							new XElement("stringProp",
						new XAttribute("name", "Argument.name"), "IS_SYNC")),
						new XElement("elementProp",
							new XAttribute("name", "SAVE_RESPONSE"),
							new XAttribute("elementType", "Argument"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.value"), "${SAVE_RESPONSES}"),
							new XElement("stringProp",
						new XAttribute("name", "Argument.metadata"), "="),
							new XElement("stringProp",
						new XAttribute("name", "Argument.name"), "SAVE_RESPONSE")
						))),
				new XElement("stringProp",
					new XAttribute("name", "classname"), "com.elderen.jmeter.AsyncRequestSampler")));
			// The Java sampler's children are its own PerfMon collector and response saver,
			// because the HTTP sampler's elements are outside its scope.
			XElement javaRequestHashTree = new XElement("hashTree");
			requestHashTree.Add(javaRequestHashTree);
			// This collector uses the same settings as the one under the HTTP sampler, so both
			// request modes record the same fields.
			javaRequestHashTree.Add(new XElement("kg.apc.jmeter.perfmon.PerfMonCollector", new XAttribute("guiclass", "kg.apc.jmeter.vizualizers.PerfMonGui"),
				new XAttribute("testclass", "kg.apc.jmeter.perfmon.PerfMonCollector"), new XAttribute("testname", "jp@gc - PerfMon Metrics Collector"),
				new XAttribute("enabled", "true"),
			new XElement("boolProp",
				new XAttribute("name", "ResultCollector.error_logging"), "false"),
			new XElement("objProp",
				new XElement("name", "saveConfig"),
				new XElement("value",
					new XAttribute("class", "SampleSaveConfiguration"),
					new XElement("time", "true"),
					new XElement("latency", "true"),
					new XElement("timestamp", "true"),
					new XElement("success", "true"),
					new XElement("label", "true"),
					new XElement("code", "true"),
					new XElement("message", "true"),
					new XElement("threadName", "true"),
					new XElement("dataType", "true"),
					new XElement("encoding", "false"),
					new XElement("assertions", "true"),
					new XElement("subresults", "true"),
					new XElement("responseData", "false"),
					new XElement("samplerData", "false"),
					new XElement("xml", "false"),
					new XElement("fieldNames", "true"),
					new XElement("responseHeaders", "false"),
					new XElement("requestHeaders", "false"),
					new XElement("responseDataOnError", "false"),
					new XElement("saveAssertionResultsFailureMessage", "true"),
					new XElement("assertionsResultsToSave", "0"),
					new XElement("bytes", "true"),
					new XElement("sentBytes", "true"),
					new XElement("threadCounts", "true"),
					new XElement("idleTime", "true"),
					new XElement("connectTime", "true")
						)),
			new XElement("stringProp",
				new XAttribute("name", "filename"), string.Empty),
			new XElement("longProp",
				new XAttribute("name", "interval_grouping"), "1000"),
			new XElement("boolProp",
				new XAttribute("name", "graph_aggregated"), "false"),
			new XElement("stringProp",
				new XAttribute("name", "include_sample_labels"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "exclude_sample_labels"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "start_offset"), string.Empty),
			new XElement("stringProp",
				new XAttribute("name", "end_offset"), string.Empty),
			new XElement("boolProp",
				new XAttribute("name", "include_checkbox_state"), "false"),
			new XElement("boolProp",
				new XAttribute("name", "exclude_checkbox_state"), "false"),
			new XElement("collectionProp",
				new XAttribute("name", "metricConnections"), string.Empty)));
			// This empty hashTree belongs to the Java sampler's collector.
			javaRequestHashTree.Add(new XElement("hashTree"));
			// This saver for the Java sampler is written disabled with the same file settings as
			// the HTTP one. Its testname WelriLorApiClientSamplerResponseSaver is the value listed
			// for both API client modes.
			javaRequestHashTree.Add(new XElement("ResultSaver",
				new XAttribute("guiclass", "ResultSaverGui"),
				new XAttribute("testclass", "ResultSaver"), new XAttribute("testname", "WelriLorApiClientSamplerResponseSaver"),
				new XAttribute("enabled", "false"),
			new XElement("stringProp",
				new XAttribute("name", "FileSaver.filename"), string.Empty),
			new XElement("boolProp",
				new XAttribute("name", "FileSaver.errorsonly"), "false"),
			new XElement("boolProp",
				new XAttribute("name", "FileSaver.skipautonumber"), "false"),
			new XElement("boolProp",
				new XAttribute("name", "FileSaver.skipsuffix"), "true"),
			new XElement("boolProp",
				new XAttribute("name", "FileSaver.successonly"), "false")));
			// This empty hashTree closes the saver, the last element of the Java sampler's
			// subtree.
			javaRequestHashTree.Add(new XElement("hashTree"));
			// The caller receives the built document. Nothing is written to disk in this method.
			return doc;
		}
	}
}
