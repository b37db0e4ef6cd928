/*
 * Holds mail in memory until recipients collect it. Send files a mail under each recipient address
 * and in a timed list. RequestMail pushes an address's pending mail, plus any supplied through
 * GetMails, down a connection and remembers that batch. SendMailDone then confirms the batch,
 * drops delivered mail and passes delivered external mail to RemoveMails. Tick expires old mail,
 * and the tables are touched only under a lock on messageList, so these calls are serialized with
 * each other.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Weldatix.Net.Internet.Mail;

using log4net;

namespace Weldatix.Net.Internet.Server
{
	public class MailServer
	{
		protected static ILog log= LogManager.GetLogger( "MailServer" );

		public delegate List<EMail> GetMailsHandler( string address );
		public delegate void RemoveMailsHandler( List<EMail> emailsList );

		public event GetMailsHandler GetMails
		{
			add { lock(this) this.getMailHandler+= value; }
			remove { lock(this) this.getMailHandler-= value; }
		}
		private GetMailsHandler getMailHandler;

		public event RemoveMailsHandler RemoveMails
		{
			add { lock(this) this.removeMailHandler+= value; }
			remove { lock(this) this.removeMailHandler-= value; }
		}
		private RemoveMailsHandler removeMailHandler;

		/// <summary>
		/// Seconds after which Tick discards a queued mail, whether or not it was delivered.
		/// </summary>
		private int messageTimeoutSec= 600; 

		/// <summary>
		/// Pending mail per recipient address; an address is dropped once its list becomes empty.
		/// </summary>
		private Hashtable addressToMessage= new Hashtable();// string -> MailServerAddressEntry
		/// <summary>
		/// Per address, the batch the last RequestMail pushed, waiting for SendMailDone, which
		/// consumes and removes it.
		/// </summary>
		private Hashtable addressToMessageSended= new Hashtable();// string -> System.Collections.ArrayList<EMail>
		private ArrayList messageList= new ArrayList();
		/// <summary>
		/// Scratch list for Tick: expired entries are gathered here first because removing from
		/// messageList while enumerating it makes the enumerator throw.
		/// </summary>
		private ArrayList toRemove= new ArrayList();

		public MailServer()
		{
		}

		/// <summary>
		/// isSended becomes true if the handler matches a mail in any sent batch; once it is true,
		/// the || skips further handler calls on sent mail. The queued loop uses |= and calls the
		/// handler on every entry, and the return value says whether any queued mail matched.
		/// </summary>
		public bool FindOnMessages( MailServerFindHandler handler, object userData, ref bool isSended )
		{
			lock( this.messageList )
			{
				isSended= false;
				foreach( ArrayList ar in this.addressToMessageSended.Values )
				{
					foreach( EMail eMail in ar )
					{
						isSended= isSended || handler( eMail, userData );
					}
				}

				bool result= false;
				foreach( MailServerMessageEntry entry in this.messageList )
				{
					result|= handler( entry.mail, userData );
				}
				return result;
			}
		}

		public void Tick( DateTime now )
		{
			lock( this.messageList )
			{
				this.toRemove.Clear();

				// Cerco le mail scadute
				foreach( object q in this.messageList )
				{
					MailServerMessageEntry entry= (MailServerMessageEntry)q;
					// The test is strictly greater: with 600 seconds, mail inserted at 10:00:00
					// survives a tick at 10:10:00 and is removed at 10:10:01.
					if( now.Subtract( entry.insertTime ).TotalSeconds > this.messageTimeoutSec )
						this.toRemove.Add( entry );
				}

				// Le cancello
				foreach( object q in this.toRemove )
				{
					MailServerMessageEntry entry= (MailServerMessageEntry)q;

					this.messageList.Remove( entry );
					foreach( string address in entry.mail.To )
					{
						MailServerAddressEntry entry2= (MailServerAddressEntry)this.addressToMessage[ address ];
						if( entry2 != null )
						{
							entry2.EMailList.Remove( entry.mail );
							if( entry2.EMailList.Count == 0 )
								this.addressToMessage.Remove( address );
						}
					}
				}
			}	
		}

		/// <summary>
		/// Does nothing unless RequestMail recorded a batch for this address and the address still
		/// has pending mail.
		/// </summary>
		public void SendMailDone( MessageConnection conn, string address )
		{
			lock( this.messageList )
			{
				MailServerAddressEntry mailServerAddressEntry= 
					(MailServerAddressEntry)this.addressToMessage[ address ];
				if( mailServerAddressEntry != null )
				{
					ArrayList messages= mailServerAddressEntry.EMailList;
					
					ArrayList array= (ArrayList)this.addressToMessageSended[ address ];
					List<EMail> externalRemoved= new List<EMail>();
					if( array != null )
					{
						this.addressToMessageSended.Remove( address );
						foreach( EMail email in array )
						{
							email.To.Sended(address);

							// remove email receipt since is sended
							messages.Remove( email );

                            if (email.External)
                                externalRemoved.Add(email);
						}

						if (this.removeMailHandler != null)
							this.removeMailHandler(externalRemoved);

						// External mail not delivered in this batch is dropped locally; the next
						// RequestMail fetches it again through GetMails.
						List<EMail> externalRemains= new List<EMail>();
						foreach (EMail email in messages)
						{
							if (email.External)
								externalRemains.Add(email);
						}
						foreach (EMail email in externalRemains)
						{
							messages.Remove(email);
						}

						// if no other email pending, remove registration
						if( mailServerAddressEntry.EMailList.Count == 0 )
							this.addressToMessage.Remove( address );

						// remove email from list
						foreach( EMail email in array )
						{
							// Only mail reporting IsSended leaves messageList; the rest stays
							// queued until Tick expires it.
							if( email.IsSended )
							{
								foreach( MailServerMessageEntry mse in this.messageList )
								{
									if( mse.mail == email )
									{
										this.messageList.Remove( mse );
										// The break is required: messageList has just changed, so
										// continuing the foreach would throw.
										break;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Mail stays pending until SendMailDone confirms it, so calling this again before that
		/// resends the same mail, and the newly recorded batch replaces the earlier one.
		/// </summary>
		public bool RequestMail( MessageConnection conn, string address )
		{
			bool result= false;

			lock( this.messageList )
			{
				MailServerAddressEntry mailServerAddressEntry= 
					(MailServerAddressEntry)this.addressToMessage[ address ];
			
				if( this.getMailHandler != null )
				{
					List<EMail> external= this.getMailHandler( address );
					if( external != null && external.Count > 0 )
					{
						if( mailServerAddressEntry == null )
						{
							mailServerAddressEntry= new MailServerAddressEntry( address );
							mailServerAddressEntry.EMailList.AddRange( external );
							this.addressToMessage.Add( address, mailServerAddressEntry );
						}
						else
							mailServerAddressEntry.EMailList.AddRange( external );
					}
				}

				if( mailServerAddressEntry != null )
				{
					// invio solo se presente la proprietà ( il che indica 
					// che sono state trovate una o + mail )
					ArrayList array= new ArrayList();
					foreach( EMail email in mailServerAddressEntry.EMailList )
					{
						log.Debug( "RequestMail send to "+email.To+ (email.AttachCount> 0? email.GetAttach( 0 ).ToString() : ""  ) );
						conn.Send( new Weldatix.Net.Internet.Messages.EMailMessage( email ) );
						array.Add( email );
					}
					// add
					this.addressToMessageSended[ address ]= array;
				}

				return result;
			}
		}

		public void Send( EMail mail )
		{
			lock( this.messageList )
			{
				this.messageList.Add( new MailServerMessageEntry( mail ) );
				foreach( string address in mail.To )
				{
					MailServerAddressEntry serverAddressEntry= 
						(MailServerAddressEntry)this.addressToMessage[ address ];
					if( serverAddressEntry == null )
					{
						serverAddressEntry= new MailServerAddressEntry( address );
						this.addressToMessage[ address ]= serverAddressEntry;
					}

					serverAddressEntry.EMailList.Add( mail );
				}
			}
		}
	}
}
