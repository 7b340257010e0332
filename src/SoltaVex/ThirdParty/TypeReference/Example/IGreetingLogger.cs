/*
 * Example interface with one method, LogGreeting, taking and returning nothing.
 */
using SoltaVex.ThirdParty.TypeReferences;
using UnityEngine;

namespace SoltaVex.ThirdParty.TypeReference.Example {
    public interface IGreetingLogger {
        void LogGreeting();
    }
}
