/*
 * Converts a backend batch token list into the service BatchList, wrapping each token and carrying
 * over its extra data.
 */
using System;
using System.Collections.Generic;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Services;

namespace Galtarix.GALNEREL.DataLayer
{
    public class Converter
    {
        /// <summary>
        /// A null input yields a BatchList with no tokens and null extra data.
        /// </summary>
        public static BatchList ToBatchList(BackendBatchList batchTokens)
        {
            List<BatchToken> tokens = new List<BatchToken>();
            Dictionary<string, string> extraData = null;
            if (batchTokens != null)
            {
                foreach (BackendBatchToken t in batchTokens)
                {
                    tokens.Add(new BatchToken(t));
                }
                extraData = batchTokens.ExtraData;
            }
            return new BatchList(tokens.ToArray(), extraData);
        }
    }
}
