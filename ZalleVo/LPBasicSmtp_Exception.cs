/*
 * Exception type that carries only a message, which it passes to the base Exception.
 */
using System;

namespace ZalleVo
{
    public class LPBasicSmtp_Exception : Exception {
        public LPBasicSmtp_Exception(string amessage) : base(amessage) {
        }
    }
}
