using System.Collections.Generic;
using System.Linq;

namespace ClientNetworking
{
	/// <summary>
	/// Pair containing the value of something before and after a change is made, with the added benefit
	/// of a nice string representation for debugging purposes.
	/// <br/>
	/// This is used with the <see cref="CollectAlteredClaims(StudioJwt, StudioJwt)"/>
	/// and <see cref="CollectAlteredFlags(StudioJwt, StudioJwt)"/> methods that are defined within the class.
	/// </summary>
	/// <typeparam name="TName">Type representing the name/key of the alteration.</typeparam>
	/// <typeparam name="TValue">Type of the values involved in the alteration.</typeparam>
	public class Alteration<TName, TValue>
	{
		/// <summary>
		/// The name is the claim name or session flag that differs between the two tokens.
		/// </summary>
		public readonly TName Name;
		public readonly TValue FormerValue;
		public readonly TValue NewValue;

		public Alteration(TName name, TValue formerValue, TValue newValue)
		{
			Name = name;
			FormerValue = formerValue;
			NewValue = newValue;
		}

		/// <summary>
		/// Prints as name(old --&gt; new); a null value shows as nothing, so "sn( --&gt; Bob)"
		/// means the claim was added.
		/// </summary>
		public override string ToString() => $"{this.Name}({this.FormerValue} --> {this.NewValue})";

		/// <summary>
		/// Finds claims that are different between the old and new JWTs and reports them in a list of <see cref="Alteration{TName, TValue}"/>s.
		/// </summary>
		/// <param name="oldJwt">The JWT being replaced.</param>
		/// <param name="newJwt">The new replacement JWT.</param>
		/// <returns>List of <see cref="Alteration{TName, TValue}"/>s where the value really did change. Claims that changed from and to <see langword="null"/>s will be skipped.
		/// No guarantees are made on the order of the Alterations in the list.</returns>
		public static List<Alteration<string, string>> CollectAlteredClaims(StudioJwt oldJwt, StudioJwt newJwt) =>
			(oldJwt != null && newJwt != null)
				? oldJwt.AllClaimNames().Union(newJwt.AllClaimNames())
					.Select(name => new { name, formerValue = oldJwt[name] })
					.Select(e => new { e, newValue = newJwt[e.name] })
					.Where(e => e.e.formerValue != e.newValue)
					.Select(e => new Alteration<string, string>(e.e.name, e.e.formerValue, e.newValue)) // could be null
					.ToList()
				: new List<Alteration<string, string>>();

		/// <summary>
		/// Like <see cref="CollectAlteredClaims(StudioJwt, StudioJwt)"/> but for the session flags.
		/// </summary>
		public static List<Alteration<SessionFlag, bool>> CollectAlteredFlags(StudioJwt oldJwt, StudioJwt newJwt)
		{
			FlagClaim oldFlags = oldJwt?.Flags;
			FlagClaim newFlags = newJwt?.Flags;

			// A token with no flags claim has null Flags, and then no flag alterations are
			// reported at all, even if the other token has flags.
			return (oldFlags != null && newFlags != null)
				? oldFlags.All.Union(newFlags.All)
					.Select(flag => new { flag, formerValue = oldFlags[flag] })
					.Select(e => new { e, newValue = newFlags[e.flag] })
					.Where(e => e.e.formerValue != e.newValue)
					.Select(e => new Alteration<SessionFlag, bool>(e.e.flag, e.e.formerValue, e.newValue))
					.ToList()
				: new List<Alteration<SessionFlag, bool>>();
		}

	}
}
