/*
 * Immutable pair of licence bounds with a day count measured from the current moment.
 */
using System;

namespace LicenseManager.Core
{
	class ValidityTime
	{
		DateTime m_startDate;
		public DateTime StartDate
		{
			get
			{
				return this.m_startDate;
			}
		}
		DateTime m_expirationDate;
		public DateTime Expiration
		{
			get
			{
				return this.m_expirationDate;
			}
		}

		public int RemainingDays
		{
			get
			{
				// TimeSpan.Days truncates toward zero: 36 hours left gives 1, and 10 hours past
				// expiry gives 0, not -1.
				return (m_expirationDate - DateTime.Now).Days;
			}
		}

		public ValidityTime(DateTime p_startDate, DateTime p_expirationDate)
		{
			m_expirationDate = p_expirationDate;
			m_startDate = p_startDate;
		}
	}
}
