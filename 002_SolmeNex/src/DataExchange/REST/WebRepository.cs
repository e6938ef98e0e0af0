/*
 * Defines an empty events class and a request-details bag: elapsed time, calling method and class,
 * optional response size.
 */
namespace SolmeNex.DataExchange.REST {
    using System;

    public class BaseRepositoryEvents {
    }

    public class BaseRepositoryRequestPorperties {
        public TimeSpan ElapsedTime { get; set; }

        public string MethodName { get; set; }

        public string ClassName { get; set; }

        public long? ResponseSize { get; set; }
    }
}
