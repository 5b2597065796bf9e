/*
 * Keeps search request entities in memory, in the order they were added, and hands out a read-only
 * view of all of them.
 */
using System;
using System.Collections.Generic;
using Briraria.Delo96.Api.Entities;

namespace Briraria.Delo.Srch.Mount
{
    public sealed class SrchMemoryStore
    {
        private readonly List<SRCH_REQUEST_Entity> _requests = new();

        public SrchMemoryStore()
        {
        }

        public void RememberSrchRequest(SRCH_REQUEST_Entity report)
        {
            // Rejecting null keeps null entries out of the list.
            ArgumentNullException.ThrowIfNull(report);
            _requests.Add(report);
        }

        public IReadOnlyList<SRCH_REQUEST_Entity> GetAllRequests()
        {
            // The wrapper reads through to the live list, so later additions show up in it.
            return _requests.AsReadOnly();
        }
    }

}
