/*
 * Builds, in memory, a JMeter test plan in which a thread group of a given size and loop count
 * sends one kind of request and checks each response. GenerateJMeterDefinition first gathers the
 * connection and request settings into a table of named variables and writes them into a User
 * Parameters element. Every sampler field then points at those variables as ${NAME} references,
 * which JMeter resolves at run time. The request type picks the sampler, and the assertion type
 * picks a set of regex extractors plus a BeanShell assertion that reads what they extract. Each
 * element is followed by a hashTree sibling holding its children, so the order of Add calls is the
 * plan's structure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RegressionTool {
    public static partial class Utils {
        #region JMeter test plan definition and execution

        /// <summary>
        /// Returns the finished document without saving or running it, and each call builds a new
        /// tree. threadsCount, executionsCount and rampUpPeriod go straight into the thread group.
        /// requestType must be one of the four cases handled below, or the method throws.
        /// contentType, soapAction and additionalHeaders reach only the HTTP sampler. Both timeouts
        /// default to 60000 and pass through as text. responseCodeAssertion is compared as text
        /// inside the BeanShell scripts, so the default 200 expects the response code "200".
        /// </summary>
        public static XDocument GenerateJMeterDefinition(string testPlanName, int threadsCount, int executionsCount,
            int rampUpPeriod, JMeterRequestType requestType, string request, string domain, string port,
            string protocol, string path, string method, string authorization, Dictionary<string, string> additionalHeaders,
            JMeterAssertionType assertionType, bool isSaveResponse, string taskId, int connectTimeout = 60000, int responseTimeout = 60000,
            string contentType = "text/xml;charset=utf-8", string soapAction = "/WelriLorWebService/RunTaskRequestSync", int responseCodeAssertion = 200) {
            // Names the values that the samplers read as ${KEY}. Three values are JMeter function
            // calls that JMeter evaluates at run time. CORRELATION_ID takes the first 20
            // characters of a random UUID; its comma is escaped as \, so JMeter does not split the
            // function arguments there. BUSINESS_TASK_ID appends the iteration and thread number
            // to taskId, so taskId T1 on iteration 3 of thread 2 gives T1_3_2. IS_SYNC is Y for
            // the two SYNC request types and N for the others. A null value is kept and ends up as
            // an empty element.
            SortedDictionary<string, string> PARAMETERS = new SortedDictionary<string, string> {
                {"SERVER_PROTOCOL", protocol},
                {"SERVER_ADDRESS", domain},
                {"SERVER_PORT", port},
                {"SERVER_PATH", path},
                {"AUTHORIZATION", authorization},
                {"REQUEST_METHOD", method},
                {"REQUEST_PAYLOAD", request},

                {"SOAP_ACTION", soapAction},

                {"CONNECT_TIMEOUT", connectTimeout.ToString()},
                {"READ_TIMEOUT", responseTimeout.ToString() },

                {"CORRELATION_ID", "${__BeanShell(UUID.randomUUID().toString().substring(0\\,20))}"},
                { "BUSINESS_TASK_ID", taskId + "_${__BeanShell(vars.getIteration();,)}_${__threadNum}" },

                { "IS_SYNC", requestType == JMeterRequestType.SYNC_EXTRACT_WELRILOR_API_CLIENT || requestType == JMeterRequestType.SYNC_EXTRACT_HTTP_SAMPLER ? "Y" : "N" },
            };

            XDocument jmx = new XDocument();
            // The root carries the format and JMeter version attributes that JMeter reads when it
            // loads the file, and its single child is the hashTree below.
            XElement jmeterTestPlan = new XElement("jmeterTestPlan", new XAttribute("version", "1.2"), new XAttribute("properties", "3.2"), new XAttribute("jmeter", "3.3 r1808647"));
            jmx.Add(jmeterTestPlan);

            // A JMX file pairs each element with the hashTree that directly follows it, which
            // holds that element's children. This top hashTree holds the TestPlan and then the
            // TestPlan's own hashTree. An element added without its hashTree would shift every
            // later pairing.
            XElement testPlanHashTree = new XElement("hashTree");
            jmeterTestPlan.Add(testPlanHashTree);

            // testPlanName is used only as the TestPlan's display name; no sampler or variable
            // refers to it.
            XElement testPlan = new XElement("TestPlan", new XAttribute("guiclass", "TestPlanGui"), new XAttribute("testclass", "TestPlan"), new XAttribute("testname", testPlanName), new XAttribute("enabled", "true"));
            testPlanHashTree.Add(testPlan);
            // Functional mode stays off, so JMeter does not record every response's data for its
            // listeners; the optional ResultSaver added at the end is what writes responses to
            // disk.
            testPlan.Add(new XElement("boolProp", new XAttribute("name", "TestPlan.functional_mode"), "false"));
            // Turning serialize_threadgroups off lets several thread groups run at once, but the
            // plan has only the one built below.
            testPlan.Add(new XElement("boolProp", new XAttribute("name", "TestPlan.serialize_threadgroups"), "false"));
            // The plan-level user-defined variables list stays empty because all run-time
            // variables come from the User Parameters element in the thread group. A new variable
            // therefore belongs in PARAMETERS, not here.
            testPlan.Add(new XElement("elementProp", new XAttribute("name", "TestPlan.user_defined_variables"), new XAttribute("elementType", "Arguments"), new XAttribute("guiclass", "ArgumentsPanel"), new XAttribute("testclass", "Arguments"), new XAttribute("testname", "User Defined Variables"), new XAttribute("enabled", "true"), new XElement("collectionProp", new XAttribute("name", "Arguments.arguments"))));

            // Holds the TestPlan's children: the thread group, followed by its hashTree.
            XElement testPlanTree = new XElement("hashTree");
            testPlanHashTree.Add(testPlanTree);

            // A single thread group, shown as Number of Users, drives the whole run; everything
            // that sends or checks requests sits in its hashTree.
            XElement threadGroup = new XElement("ThreadGroup", new XAttribute("guiclass", "ThreadGroupGui"), new XAttribute("testclass", "ThreadGroup"), new XAttribute("testname", "Number of Users"), new XAttribute("enabled", "true"));
            testPlanTree.Add(threadGroup);
            // The loop controller runs the thread's children executionsCount times and then stops,
            // because continue_forever is false. Each thread does the full count, so threadsCount
            // 10 with executionsCount 5 sends 50 requests in total.
            threadGroup.Add(new XElement("elementProp", new XAttribute("name", "ThreadGroup.main_controller"), new XAttribute("elementType", "LoopController"), new XAttribute("guiclass", "LoopControlPanel"), new XAttribute("testclass", "LoopController"), new XAttribute("testname", "Loop Controller"), new XAttribute("enabled", "true"), new XElement("boolProp", new XAttribute("name", "LoopController.continue_forever"), "false"), new XElement("stringProp", new XAttribute("name", "LoopController.loops"), executionsCount.ToString())));
            threadGroup.Add(new XElement("stringProp", new XAttribute("name", "ThreadGroup.num_threads"), threadsCount));
            // ramp_time spreads thread start-up over rampUpPeriod seconds. For example, 10 threads
            // with rampUpPeriod 20 start about one every 2 seconds, and 0 starts them all at once.
            threadGroup.Add(new XElement("stringProp", new XAttribute("name", "ThreadGroup.ramp_time"), rampUpPeriod));
            // With the scheduler off there is no duration or start delay, so the run ends when
            // every thread has finished its loops.
            threadGroup.Add(new XElement("boolProp", new XAttribute("name", "ThreadGroup.scheduler"), "false"));

            // Holds the thread group's children in this order: the User Parameters element, its
            // empty hashTree, the chosen sampler and the sampler's hashTree.
            XElement threadGroupHashTree = new XElement("hashTree");
            testPlanTree.Add(threadGroupHashTree);

            // Writes the variable names and their values as two separate lists, each built by its
            // own enumeration of PARAMETERS, and JMeter matches a name to a value by position.
            // Both passes read the same SortedDictionary, so the lists line up. Building either
            // list from a different collection or in a different order would give each variable
            // the wrong value. The single inner collection under thread_values is the one row of
            // values that all threads use, and each stringProp name is a fresh RANDOM.Next()
            // value.
            threadGroupHashTree.Add(new XElement("UserParameters", new XAttribute("guiclass", "UserParametersGui"), new XAttribute("testclass", "UserParameters"), new XAttribute("testname", "Identifiers"), new XAttribute("enabled", "true"),
                new XElement("collectionProp", new XAttribute("name", "UserParameters.names"), PARAMETERS.Select(variable => new XElement("stringProp", new XAttribute("name", RANDOM.Next().ToString()), variable.Key))),
                new XElement("collectionProp", new XAttribute("name", "UserParameters.thread_values"), new XElement("collectionProp", new XAttribute("name", "1980347981"), PARAMETERS.Select(variable => new XElement("stringProp", new XAttribute("name", RANDOM.Next().ToString()), variable.Value)))),
                new XElement("boolProp", new XAttribute("name", "UserParameters.per_iteration"), "false")
                ));

            // Empty hashTree: the User Parameters element has no children, but it still needs this
            // sibling so that the sampler is not paired as one of its children.
            threadGroupHashTree.Add(new XElement("hashTree"));

            // Adds exactly one sampler, always named Request. Its field values are ${...}
            // references, so changing a connection setting means changing PARAMETERS, not these
            // elements.
            switch (requestType) {
                case JMeterRequestType.SYNC_EXTRACT_HTTP_SAMPLER:
                    // The HTTP sampler sends REQUEST_PAYLOAD as a raw body through one unnamed
                    // argument, because postBodyRaw is true. Host, port, protocol, path, method
                    // and both timeouts come from the variables. follow_redirects is on,
                    // auto_redirects is off and keep-alive is on. CORRELATION_ID, BUSINESS_TASK_ID
                    // and IS_SYNC are not sent by this sampler; Authorization travels in the
                    // header manager added below.
                    threadGroupHashTree.Add(new XElement("HTTPSamplerProxy",
                        new XAttribute("guiclass", "HttpTestSampleGui"), new XAttribute("testclass", "HTTPSamplerProxy"), new XAttribute("testname", "Request"), new XAttribute("enabled", "true"),
                        new XElement("boolProp", new XAttribute("name", "HTTPSampler.postBodyRaw"), "true"),
                        new XElement("elementProp", new XAttribute("name", "HTTPsampler.Arguments"), new XAttribute("elementType", "Arguments"),
                            new XElement("collectionProp", new XAttribute("name", "Arguments.arguments"),
                                new XElement("elementProp", new XAttribute("name", ""), new XAttribute("elementType", "HTTPArgument"),
                                    new XElement("boolProp", new XAttribute("name", "HTTPArgument.always_encode"), "false"),
                                    new XElement("stringProp", new XAttribute("name", "Argument.value"), "${REQUEST_PAYLOAD}"),
                                    new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "=")))),
                        new XElement("stringProp", new XAttribute("name", "HTTPSampler.domain"), "${SERVER_ADDRESS}"),
                        new XElement("stringProp", new XAttribute("name", "HTTPSampler.port"), "${SERVER_PORT}"),
                        new XElement("stringProp", new XAttribute("name", "HTTPSampler.protocol"), "${SERVER_PROTOCOL}"),
                        new XElement("stringProp", new XAttribute("name", "HTTPSampler.path"), "${SERVER_PATH}"),
                        new XElement("stringProp", new XAttribute("name", "HTTPSampler.method"), "${REQUEST_METHOD}"),
                        new XElement("stringProp", new XAttribute("name", "HTTPSampler.follow_redirects"), "true"),
                        new XElement("stringProp", new XAttribute("name", "HTTPSampler.auto_redirects"), "false"),
                        new XElement("stringProp", new XAttribute("name", "HTTPSampler.use_keepalive"), "true"),
                        new XElement("stringProp", new XAttribute("name", "HTTPSampler.DO_MULTIPART_POST"), "false"),
                        new XElement("stringProp", new XAttribute("name", "HTTPSampler.connect_timeout"), "${CONNECT_TIMEOUT}"),
                        new XElement("stringProp", new XAttribute("name", "HTTPSampler.response_timeout"), "${READ_TIMEOUT}")));
                    break;
                // Both API client types build the identical Java sampler with the same class. The
                // only thing that tells sync from async at run time is the IS_SYNC argument, Y or
                // N from PARAMETERS.
                case JMeterRequestType.SYNC_EXTRACT_WELRILOR_API_CLIENT:
                case JMeterRequestType.ASYNC_EXTRACT_WELRILOR_API_CLIENT:
                    // Some argument names differ from the variables they read: PROTOCOL takes
                    // SERVER_PROTOCOL, SERVER takes SERVER_ADDRESS, PAYLOAD takes REQUEST_PAYLOAD
                    // and TIMEOUT takes READ_TIMEOUT. The other arguments keep the variable's
                    // name. CONNECT_TIMEOUT, REQUEST_METHOD and SOAP_ACTION are not passed, so
                    // those settings have no effect for this type.
                    threadGroupHashTree.Add(new XElement("JavaSampler",
                        new XAttribute("guiclass", "JavaTestSamplerGui"), new XAttribute("testclass", "JavaSampler"), new XAttribute("testname", "Request"), new XAttribute("enabled", "true"),
                                new XElement("elementProp", new XAttribute("name", "arguments"), new XAttribute("elementType", "Arguments"), new XAttribute("guiclass", "ArgumentsPanel"), new XAttribute("testclass", "Arguments"), new XAttribute("enabled", "true"), new XElement("collectionProp", new XAttribute("name", "Arguments.arguments"),
                                    new XElement("elementProp", new XAttribute("name", "CORRELATION_ID"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${CORRELATION_ID}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "CORRELATION_ID")),
                                    new XElement("elementProp", new XAttribute("name", "BUSINESS_TASK_ID"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${BUSINESS_TASK_ID}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "BUSINESS_TASK_ID")),
                                    new XElement("elementProp", new XAttribute("name", "PROTOCOL"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${SERVER_PROTOCOL}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "PROTOCOL")),
                                    new XElement("elementProp", new XAttribute("name", "SERVER"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${SERVER_ADDRESS}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "SERVER")),
                                    new XElement("elementProp", new XAttribute("name", "PORT"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${SERVER_PORT}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "PORT")),
                                    new XElement("elementProp", new XAttribute("name", "PATH"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${SERVER_PATH}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "PATH")),
                                    new XElement("elementProp", new XAttribute("name", "PAYLOAD"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${REQUEST_PAYLOAD}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "PAYLOAD")),
                                    new XElement("elementProp", new XAttribute("name", "AUTHORIZATION"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${AUTHORIZATION}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "AUTHORIZATION")),
                                    new XElement("elementProp", new XAttribute("name", "TIMEOUT"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${READ_TIMEOUT}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "TIMEOUT")),
                                    new XElement("elementProp", new XAttribute("name", "IS_SYNC"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${IS_SYNC}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "IS_SYNC")))),
                        new XElement("stringProp", new XAttribute("name", "classname"), "com.elderen.jmeter.AsyncRequestSampler")));
                    break;
                case JMeterRequestType.IMPORT_SERVICE:
                    // The import sampler takes the same arguments as the API client sampler except
                    // IS_SYNC. It never receives that argument, although PARAMETERS still sets it
                    // to N, and it names a different Java class.
                    threadGroupHashTree.Add(new XElement("JavaSampler",
                        new XAttribute("guiclass", "JavaTestSamplerGui"), new XAttribute("testclass", "JavaSampler"), new XAttribute("testname", "Request"), new XAttribute("enabled", "true"),
                                new XElement("elementProp", new XAttribute("name", "arguments"), new XAttribute("elementType", "Arguments"), new XAttribute("guiclass", "ArgumentsPanel"), new XAttribute("testclass", "Arguments"), new XAttribute("enabled", "true"), new XElement("collectionProp", new XAttribute("name", "Arguments.arguments"),
                                    new XElement("elementProp", new XAttribute("name", "CORRELATION_ID"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${CORRELATION_ID}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "CORRELATION_ID")),
                                    new XElement("elementProp", new XAttribute("name", "BUSINESS_TASK_ID"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${BUSINESS_TASK_ID}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "BUSINESS_TASK_ID")),
                                    new XElement("elementProp", new XAttribute("name", "PROTOCOL"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${SERVER_PROTOCOL}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "PROTOCOL")),
                                    new XElement("elementProp", new XAttribute("name", "SERVER"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${SERVER_ADDRESS}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "SERVER")),
                                    new XElement("elementProp", new XAttribute("name", "PORT"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${SERVER_PORT}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "PORT")),
                                    new XElement("elementProp", new XAttribute("name", "PATH"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${SERVER_PATH}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "PATH")),
                                    new XElement("elementProp", new XAttribute("name", "PAYLOAD"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${REQUEST_PAYLOAD}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "PAYLOAD")),
                                    new XElement("elementProp", new XAttribute("name", "AUTHORIZATION"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${AUTHORIZATION}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "AUTHORIZATION")),
                                    new XElement("elementProp", new XAttribute("name", "TIMEOUT"), new XAttribute("elementType", "Argument"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.value"), "${READ_TIMEOUT}"),
                                        new XElement("stringProp", new XAttribute("name", "Argument.metadata"), "="),
                                        new XElement("stringProp", new XAttribute("name", "Argument.name"), "TIMEOUT")))),
                        new XElement("stringProp", new XAttribute("name", "classname"), "com.elderen.jmeter.ImportServiceRequestSampler")));
                    break;
                default:
                    // Thrown before any sampler is added, so an unhandled request type produces an
                    // exception and never a plan without a sampler.
                    throw new Exception("Unsupported request type");
            }

            // Holds the sampler's children, and elements placed here apply only to that sampler.
            // In order, these are the header manager, the extractors and assertion, the metrics
            // collector and the optional response saver, each followed by its own hashTree.
            XElement requestHashTree = new XElement("hashTree");
            threadGroupHashTree.Add(requestHashTree);

            // Only the HTTP sampler gets a header manager; the Java samplers receive AUTHORIZATION
            // as an argument instead. additionalHeaders is enumerated only here, so it may be null
            // for the other request types. It must not be null for this one, because Select throws
            // on a null source.
            if (requestType == JMeterRequestType.SYNC_EXTRACT_HTTP_SAMPLER) {
                // Headers go out in this order: Content-Type with the literal contentType, then
                // SOAPAction, then Authorization, then each extra header as a literal name and
                // value. SOAPAction comes from the SOAP_ACTION variable and is added only when
                // soapAction is neither null nor empty. Authorization comes from its variable and
                // is added even when that variable is empty. The conditional yields either a
                // one-element array or an empty one; LINQ to XML adds the items of an array passed
                // as content, so the empty array adds no header.
                requestHashTree.Add(new XElement("HeaderManager", new XAttribute("guiclass", "HeaderPanel"), new XAttribute("testclass", "HeaderManager"), new XAttribute("testname", "HTTP Header Manager"), new XAttribute("enabled", "true"), new XElement("collectionProp", new XAttribute("name", "HeaderManager.headers"),
                    new XElement("elementProp", new XAttribute("name", ""), new XAttribute("elementType", "Header"),
                        new XElement("stringProp", new XAttribute("name", "Header.name"), "Content-Type"),
                        new XElement("stringProp", new XAttribute("name", "Header.value"), contentType)),
                    !string.IsNullOrEmpty(soapAction) ? new[] { new XElement("elementProp", new XAttribute("name", ""), new XAttribute("elementType", "Header"),
                        new XElement("stringProp", new XAttribute("name", "Header.name"), "SOAPAction"),
                        new XElement("stringProp", new XAttribute("name", "Header.value"), "${SOAP_ACTION}")) } : new XElement[0],
                    new XElement("elementProp", new XAttribute("name", ""), new XAttribute("elementType", "Header"),
                        new XElement("stringProp", new XAttribute("name", "Header.name"), "Authorization"),
                        new XElement("stringProp", new XAttribute("name", "Header.value"), $"${{AUTHORIZATION}}")),
                    additionalHeaders.Select(header => new XElement("elementProp", new XAttribute("name", ""), new XAttribute("elementType", "Header"), new XElement("stringProp", new XAttribute("name", "Header.name"), header.Key), new XElement("stringProp", new XAttribute("name", "Header.value"), header.Value))))));

                // Empty hashTree closing the header manager, which has no children of its own.
                requestHashTree.Add(new XElement("hashTree"));
            }

            // Each assertion type adds its regex extractors first and then a BeanShell assertion
            // that reads their variables. JMeter runs post-processors before assertions, so the
            // variables are set by the time the script runs. An assertionType not listed here adds
            // neither, and the plan is still returned. Every extractor reads the body only, uses
            // group 1 of the first match and has an empty default. The scripts treat a null or
            // empty variable as no match.
            switch (assertionType) {
                case JMeterAssertionType.EJM_STATUS_SOAP:
                    // TSR records whether the body contains the text taskStatusResponse, starting
                    // with a lowercase t, anywhere. The script below only checks whether it is
                    // empty or not.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "TSR"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "(taskStatusResponse)"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // Fault captures the whole opening s11:Fault tag, attributes included. It is
                    // used only to decide whether FaultString is added to the failure message.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "Fault"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "(<s11:Fault[^<>]*>)"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // FaultString takes the text after <faultstring> up to the next tag, so
                    // <faultstring>Timeout</faultstring> gives Timeout.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "FaultString"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "<faultstring>([^<>]*)"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // Status reads the text of the first eag1:status element, and the script
                    // requires it to be exactly SUCCESS.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "Status"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "<eag1:status>([^<>]*)"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // Reason reads the first eag1:description element and is appended to the
                    // failure message only when it is not empty.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "Reason"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "<eag1:description>([^<>]*)"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // The checks run in order and only the first failure is reported. A response
                    // code other than responseCodeAssertion fails first, so with the default a 500
                    // gives Returned response code is 500, expected 200. Next, an empty TSR fails,
                    // quoting FaultString when a Fault tag was found. Last, any Status other than
                    // SUCCESS fails, including no status at all, and the message quotes Reason.
                    // The doubled braces in the C# string become single braces in the generated
                    // script.
                    string beanshell = $"if (ResponseCode == null || !ResponseCode.equals(\"{responseCodeAssertion}\")) {{\r\n\tFailure = true;\r\n\tFailureMessage = \"Returned response code is \" + ResponseCode + \", expected {responseCodeAssertion}\";\r\n}} else if (vars.get(\"TSR\") == null || vars.get(\"TSR\").isEmpty()) {{\r\n\tFailure = true;\r\n     FailureMessage = \"Response is not a valid TSR.\" + (vars.get(\"Fault\") != null && !vars.get(\"Fault\").isEmpty() ? \" Fault message: \" + vars.get(\"FaultString\") : \"\");\r\n}} else if (vars.get(\"Status\") == null || !vars.get(\"Status\").equals(\"SUCCESS\")) {{\r\n        Failure = true;\r\n        FailureMessage = \"Returned TSR status is '\" + vars.get(\"Status\") + \"'.\" + (vars.get(\"Reason\") != null && !vars.get(\"Reason\").isEmpty() ? \" Detailed error: \" + vars.get(\"Reason\") : \"\");\r\n}}";
                    // resetInterpreter is false, so one BeanShell interpreter is kept between
                    // samples instead of being recreated for each one.
                    requestHashTree.Add(new XElement("BeanShellAssertion", new XAttribute("guiclass", "BeanShellAssertionGui"), new XAttribute("testclass", "BeanShellAssertion"), new XAttribute("testname", "BeanShell Assertion"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "BeanShellAssertion.query"), beanshell), new XElement("stringProp", new XAttribute("name", "BeanShellAssertion.filename"), string.Empty), new XElement("stringProp", new XAttribute("name", "BeanShellAssertion.parameters"), string.Empty), new XElement("boolProp", new XAttribute("name", "BeanShellAssertion.resetInterpreter"), "false")));
                    requestHashTree.Add(new XElement("hashTree"));
                    break;
                // Accepts either an XML TSR or an XML extract. Besides the XML markers, it also
                // captures JSON status fields, which are used only to explain a failure when the
                // server answered with JSON instead of XML.
                case JMeterAssertionType.EJM_STATUS_REST_XML:
                    // The ns2 prefix is optional, so both <WelriLor and <ns2:WelriLor count as an
                    // XML response.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "WelriLor"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "(<(ns2:)?WelriLor)"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // JSONStatusItem notes whether a quoted statusItem key appears. In this case
                    // it only decides whether the JSON status and reason are quoted in the failure
                    // message.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "JSONStatusItem"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "(\"statusItem\")"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // JSONStatus takes the first quoted value after a status key. In "status" :
                    // "FAILED", the pattern skips to the colon, then to the opening quote, and
                    // captures FAILED.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "JSONStatus"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "\"status\"[^:]*:[^\"]*\"([^\"]*)\""), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // JSONReason uses the same pattern for the description key, so "description":
                    // "Bad id" gives Bad id. Because the capture stops at the first quote, a value
                    // containing an escaped quote is cut there.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "JSONReason"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "\"description\"[^:]*:[^\"]*\"([^\"]*)\""), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // The match is case-sensitive on TaskStatusResponse. This is what separates a
                    // status response, whose status is checked, from an extract, which passes once
                    // it is WelriLor.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "TaskStatusResponse"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "(TaskStatusResponse)"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // Status here matches only the ns2-prefixed status element, unlike the root
                    // check above, which accepts the root with or without the prefix.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "Status"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "<ns2:status>([^<>]*)"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // Reason reads the first ns2:description element and is quoted only when the
                    // TSR status check fails.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "Reason"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "<ns2:description>([^<>]*)"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // Fails on a wrong response code, or when there is no WelriLor root. Otherwise
                    // it fails only when a TSR is present whose status is not SUCCESS. An XML
                    // extract without a TSR passes.
                    beanshell = $"if (ResponseCode == null || !ResponseCode.equals(\"{responseCodeAssertion}\")) {{\r\n\tFailure = true;\r\n\tFailureMessage = \"Returned response code is \" + ResponseCode + \", expected {responseCodeAssertion}\";\r\n}} else if (vars.get(\"WelriLor\") == null || vars.get(\"WelriLor\").isEmpty()) {{\r\n\tFailure = true;\r\n\tFailureMessage = \"Response is neither a valid XML TSR nor a valid XML extract.\" + (vars.get(\"JSONStatusItem\") != null && !vars.get(\"JSONStatusItem\").isEmpty() ? \" JSON TSR found with status: \" + vars.get(\"JSONStatus\") + \". Detailed error: \" + vars.get(\"JSONReason\") : \"\");\r\n}} else if (vars.get(\"TaskStatusResponse\") != null && !vars.get(\"TaskStatusResponse\").isEmpty() && vars.get(\"Status\") != null && !vars.get(\"Status\").equals(\"SUCCESS\")) {{\r\n\tFailure = true;\r\n\tFailureMessage = \"Returned TSR status is '\" + vars.get(\"Status\") + \"'.\" + (vars.get(\"Reason\") != null && !vars.get(\"Reason\").isEmpty() ? \" Detailed error: \" + vars.get(\"Reason\") : \"\");\r\n}}";
                    // When the WelriLor root is missing but a statusItem key was found, the
                    // message adds the JSON values. For example: JSON TSR found with status:
                    // FAILED. Detailed error: Bad id.
                    requestHashTree.Add(new XElement("BeanShellAssertion", new XAttribute("guiclass", "BeanShellAssertionGui"), new XAttribute("testclass", "BeanShellAssertion"), new XAttribute("testname", "BeanShell Assertion"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "BeanShellAssertion.query"), beanshell), new XElement("stringProp", new XAttribute("name", "BeanShellAssertion.filename"), string.Empty), new XElement("stringProp", new XAttribute("name", "BeanShellAssertion.parameters"), string.Empty), new XElement("boolProp", new XAttribute("name", "BeanShellAssertion.resetInterpreter"), "false")));
                    requestHashTree.Add(new XElement("hashTree"));
                    break;
                // Accepts either a JSON TSR, marked by a statusItem key, or a JSON extract, marked
                // by an eagleJSONType key.
                case JMeterAssertionType.EJM_STATUS_REST_JSON:
                    // StatusItem records whether a quoted statusItem key is present. It both
                    // qualifies the response as valid and switches on the status check.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "StatusItem"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "(\"statusItem\")"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // EagleJSONType records whether a quoted eagleJSONType key is present. It only
                    // qualifies the response as valid and triggers no status check.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "EagleJSONType"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "(\"eagleJSONType\")"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // Status and Reason use the same key-then-quoted-value patterns as the JSON
                    // diagnostics in the XML case, reading the first status and description values
                    // in the body.
                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "Status"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "\"status\"[^:]*:[^\"]*\"([^\"]*)\""), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    requestHashTree.Add(new XElement("RegexExtractor", new XAttribute("guiclass", "RegexExtractorGui"), new XAttribute("testclass", "RegexExtractor"), new XAttribute("testname", "Regular Expression Extractor"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.useHeaders"), "false"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.refname"), "Reason"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.regex"), "\"description\"[^:]*:[^\"]*\"([^\"]*)\""), new XElement("stringProp", new XAttribute("name", "RegexExtractor.template"), "$1$"), new XElement("stringProp", new XAttribute("name", "RegexExtractor.default"), string.Empty), new XElement("stringProp", new XAttribute("name", "RegexExtractor.match_number"), "1")));
                    requestHashTree.Add(new XElement("hashTree"));

                    // Fails on a wrong response code, and then when neither marker key is present.
                    // A response with StatusItem must carry status SUCCESS, and a missing status
                    // fails too; in the XML case, by contrast, a TSR without a captured status
                    // passes. A response with only eagleJSONType passes once the code matches. For
                    // example, a 200 body with statusItem and "status": "ERROR" fails with
                    // Returned TSR status is 'ERROR'.
                    beanshell = $"if (ResponseCode == null || !ResponseCode.equals(\"{responseCodeAssertion}\")) {{\r\n\tFailure = true;\r\n\tFailureMessage = \"Returned response code is \" + ResponseCode + \", expected {responseCodeAssertion}\";\r\n}} else if ((vars.get(\"EagleJSONType\") == null || vars.get(\"EagleJSONType\").isEmpty()) && (vars.get(\"StatusItem\") == null || vars.get(\"StatusItem\").isEmpty())) {{\r\n\tFailure = true;\r\n     FailureMessage = \"Response is neither a valid JSON TSR nor a valid JSON extract.\";\r\n}} else if (vars.get(\"StatusItem\") != null && !vars.get(\"StatusItem\").isEmpty() && (vars.get(\"Status\") == null || !vars.get(\"Status\").equals(\"SUCCESS\"))) {{\r\n        Failure = true;\r\n        FailureMessage = \"Returned TSR status is '\" + vars.get(\"Status\") + \"'.\" + (vars.get(\"Reason\") != null && !vars.get(\"Reason\").isEmpty() ? \" Detailed error: \" + vars.get(\"Reason\") : \"\");\r\n}}";
                    // Same assertion element as in the other cases; only the script differs.
                    requestHashTree.Add(new XElement("BeanShellAssertion", new XAttribute("guiclass", "BeanShellAssertionGui"), new XAttribute("testclass", "BeanShellAssertion"), new XAttribute("testname", "BeanShell Assertion"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "BeanShellAssertion.query"), beanshell), new XElement("stringProp", new XAttribute("name", "BeanShellAssertion.filename"), string.Empty), new XElement("stringProp", new XAttribute("name", "BeanShellAssertion.parameters"), string.Empty), new XElement("boolProp", new XAttribute("name", "BeanShellAssertion.resetInterpreter"), "false")));
                    requestHashTree.Add(new XElement("hashTree"));
                    break;
            }

            // Every plan gets a PerfMon metrics collector under the sampler, whatever the request
            // and assertion types. Its filename and metric connection list are empty, so the plan
            // itself names no output file and no monitored connection. Its save flags leave
            // response data, sampler data and headers out of the results it records.
            requestHashTree.Add(new XElement("kg.apc.jmeter.perfmon.PerfMonCollector", new XAttribute("guiclass", "kg.apc.jmeter.vizualizers.PerfMonGui"), new XAttribute("testclass", "kg.apc.jmeter.perfmon.PerfMonCollector"), new XAttribute("testname", "jp@gc - PerfMon Metrics Collector"), new XAttribute("enabled", "true"), new XElement("boolProp", new XAttribute("name", "ResultCollector.error_logging"), "false"), new XElement("objProp", new XElement("name", "saveConfig"), new XElement("value", new XAttribute("class", "SampleSaveConfiguration"), new XElement("time", "true"), new XElement("latency", "true"), new XElement("timestamp", "true"), new XElement("success", "true"), new XElement("label", "true"), new XElement("code", "true"), new XElement("message", "true"), new XElement("threadName", "true"), new XElement("dataType", "true"), new XElement("encoding", "false"), new XElement("assertions", "true"), new XElement("subresults", "true"), new XElement("responseData", "false"), new XElement("samplerData", "false"), new XElement("xml", "false"), new XElement("fieldNames", "true"), new XElement("responseHeaders", "false"), new XElement("requestHeaders", "false"), new XElement("responseDataOnError", "false"), new XElement("saveAssertionResultsFailureMessage", "true"), new XElement("assertionsResultsToSave", "0"), new XElement("bytes", "true"), new XElement("sentBytes", "true"), new XElement("threadCounts", "true"), new XElement("idleTime", "true"), new XElement("connectTime", "true"))), new XElement("stringProp", new XAttribute("name", "filename"), string.Empty), new XElement("longProp", new XAttribute("name", "interval_grouping"), "1000"), new XElement("boolProp", new XAttribute("name", "graph_aggregated"), "false"), new XElement("stringProp", new XAttribute("name", "include_sample_labels"), string.Empty), new XElement("stringProp", new XAttribute("name", "exclude_sample_labels"), string.Empty), new XElement("stringProp", new XAttribute("name", "start_offset"), string.Empty), new XElement("stringProp", new XAttribute("name", "end_offset"), string.Empty), new XElement("boolProp", new XAttribute("name", "include_checkbox_state"), "false"), new XElement("boolProp", new XAttribute("name", "exclude_checkbox_state"), "false"), new XElement("collectionProp", new XAttribute("name", "metricConnections"), string.Empty)));
            requestHashTree.Add(new XElement("hashTree"));

            // The response saver has an empty filename prefix and no suffix, and auto-numbers each
            // file so that every response gets its own name.
            // It saves every response, failed or successful.
            if (isSaveResponse) {
                requestHashTree.Add(new XElement("ResultSaver", new XAttribute("guiclass", "ResultSaverGui"), new XAttribute("testclass", "ResultSaver"), new XAttribute("testname", "Save Responses to a file"), new XAttribute("enabled", "true"), new XElement("stringProp", new XAttribute("name", "FileSaver.filename"), string.Empty), new XElement("boolProp", new XAttribute("name", "FileSaver.errorsonly"), "false"), new XElement("boolProp", new XAttribute("name", "FileSaver.skipautonumber"), "false"), new XElement("boolProp", new XAttribute("name", "FileSaver.skipsuffix"), "true"), new XElement("boolProp", new XAttribute("name", "FileSaver.successonly"), "false")));
                requestHashTree.Add(new XElement("hashTree"));
            }

            // Nothing is written here; the caller decides where the returned document is saved
            // before JMeter can load it.
            return jmx;
        }

        #endregion
    }
}
