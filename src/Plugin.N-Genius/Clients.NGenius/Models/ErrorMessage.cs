namespace Clients.NGenius.Models
{
    public class ErrorMessage
    {
        /// <summary>300 - terminal not reachable, 101 - timed out, 203 - nothing to update.</summary>
        public int Status { get; set; }
        public string Message { get; set; }
    }
}
