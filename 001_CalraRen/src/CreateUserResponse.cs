/*
 * A plain property bag with a status, a procedure name, error text and account details such as
 * email, date of birth and a newsletter flag.
 */
using System;

namespace CalraRen
{
		public class CreateUserResponse
		{
			public string Status { get; set; }
			public string ProcName { get; set; }
			public string ErrorDesc { get; set; }
			public DateTime DOB { get; set; }
			public string Email { get; set; }
			public string Passwd { get; set; }
			public string IPAddr { get; set; }
			public bool ActiveNews { get; set; }
		}
}
