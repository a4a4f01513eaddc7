/*
 * Represents a named user with an operator level and a rights object, and finds a user by exact
 * name in a collection.
 */
using System;
using System.Collections.Generic;

namespace WELRORA.Lib
{
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[Serializable()]
		public class User
		{
				public UserRights UserRights { get; set; }
				public string Name { get; set; }
				public EnOperatorLevel Level { get; set; }

				public User()
				{
						UserRights = new UserRights();
				}
				public void ResetUserRightsAccordingToLevel()
				{
						UserRights.SetAll( Level );
				}

				/// <summary>
				/// Returns null for a null name or a null collection; names are compared ordinally
				/// and case-sensitively, and the first match wins.
				/// </summary>
				public static User GetUserByName( ICollection<User> users, string name )
				{
						if ( name == null )
								return null;

						if ( users != null )
								foreach ( User user in users )
										if ( user.Name == name )
												return user;

						return null;
				}
		}
}
