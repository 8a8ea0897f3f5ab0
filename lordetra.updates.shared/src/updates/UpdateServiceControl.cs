/*
 * Command naming a service and whether to start, stop or restart it.
 */
using System;
using lordetra.services;

namespace lordetra.updates.shared.updates
{
    public class UpdateServiceControl
    {
        /// <summary>
        /// Values start at 1, so a default Actions value of 0 matches no named action.
        /// </summary>
        public enum Actions
        {
            start = 1,
            stop = 2,
            restart = 3
        }
        public string                                   Service {get;set;}

        public Actions                                  Action {get;set;}
    }
}
