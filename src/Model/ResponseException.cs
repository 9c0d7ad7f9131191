using System;

namespace BriveVik.Model
{
    /// <summary>
    /// The error body of a non-success answer: {"errorcode": N, "errorMessage": "..."}.
    /// </summary>
    public class ResponseException : Exception
    {
        public int Errorcode { get; set; }

        public string ErrorMessage { get; set; }
    }
}
