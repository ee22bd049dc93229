/*
 * Declares the outcome fields a reply exposes: item count, success, description, caught exception
 * and authorization flag.
 */
using System;

namespace IxneLio.Models
{
    interface IResponse
    {

        int TotalItems { get; set; }
        bool Success { get; set; }
        string ResultDescription { get; set; }
        Exception InnerException { get; set; }
        bool Unauthorized { get; set; }
    }
}
