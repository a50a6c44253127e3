/*
 * Callback contract that receives an ActionQueue together with the exception to process.
 */
using System;

namespace ElvaVio.Common
{
    public interface IActionQueueExceptionHandler
    {
        void ProcessException(ActionQueue queue, Exception e);
    }
}
