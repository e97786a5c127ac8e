/*
 * Builds a source id for a terminal transaction from the current UTC time and the number of the
 * first cafe session.
 */
using System;
using System.Linq;
using Resto.Front.Api;

namespace Plugin.App.Extensions
{
    internal static class OperationServiceExtension
    {
        public static string GetSourceId(this IOperationService operationService)
        {
            // The result is 14 timestamp digits followed by the session number, or by "0" when
            // there is no cafe session.
            var dateNowOfUtc = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            var cafeSession = operationService.GetCafeSessions().FirstOrDefault();
            return cafeSession is not null
                ? $"{dateNowOfUtc}{cafeSession.Number}"
                : $"{dateNowOfUtc}0";
        }
    }
}
