/*
 * Loads and saves a GameInfo as XML in a device storage container, running asynchronously and
 * reporting through public fields. LoadGameInfo and a manual SaveGameInfo show the device
 * selector, and its callback runs AccessStorage. An automatic save reuses the chosen device on a
 * new thread. StorageAction picks the work, StorageBusy stays true until AccessStorage or the
 * callback clears it, and storageResult and StorageError hold the outcome, so callers poll these
 * fields. lastTargetData keeps a copy of the last data loaded or saved, so unchanged automatic
 * saves are skipped.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Selmetro
{
	public class StorageManager
	{
		public GameInfo targetData = null;
		private GameInfo lastTargetData = null;
		
		public bool isStorageConnected
		{
			get
			{
				return storageDevice != null && storageDevice.IsConnected;
			}
		}
		
		private StorageDevice storageDevice;
		public string StorageAction;
		public bool StorageBusy;
		public bool isFirstSelect = true;
		public StorageResult storageResult;
		public string StorageError = "";
		
		private string MyGameContainerName = "SELMETRO SAVE DATA";
		private string GameInfoFileName = "SaveData.txt";
		
		public void LoadGameInfo()
		{
			StorageAction = "load";
			StorageBusy = true;
			// Failed stays as the result unless a later step records another outcome.
			storageResult = StorageResult.Failed;
			StorageError = "";
			
			// Clearing the device makes isStorageConnected false until the selector returns.
			storageDevice = null;
			StorageDevice.BeginShowSelector( new AsyncCallback( GetStorageDevice ) , null );
		}
		
		public bool SaveGameInfo( bool isAutoSave )
		{
			StorageAction = "save";
			StorageBusy = true;
			storageResult = StorageResult.Failed;
			
			if ( isAutoSave )
			{
				// With no connected device, an automatic save does nothing and still returns true.
				if ( !isStorageConnected )
				{
					// don't save
					StorageBusy = false;
					return true;
				}
				
				if ( lastTargetData != null && targetData != null )
				{
					MemoryStream new_ms = new MemoryStream();
					MemoryStream last_ms = new MemoryStream();
					targetData.Serialize(new_ms);
					lastTargetData.Serialize(last_ms);
					
					// same file ?
					if ( new_ms.Length == last_ms.Length )
					{
						// Equal serialized lengths lead to a byte-by-byte comparison. If every
						// byte matches, the save is skipped and marked Succeeded, and the method
						// returns false, its only false result.
						byte[] newBytes = new_ms.ToArray();
						byte[] lastBytes = last_ms.ToArray();
						int i;
						for ( i = 0 ; i < newBytes.Length ; i++ )
						{
							if ( newBytes[i] != lastBytes[i] ) break;
						}
						
						if ( i == newBytes.Length )
						{
							// don't save
							StorageBusy = false;
							storageResult = StorageResult.Succeeded;
							return false;
						}
					}
				}
				
				// Automatic saves reuse the device from an earlier selection and write on a new
				// thread, so the method returns while StorageBusy is still true.
				Thread worker = new Thread( AccessStorage );
				worker.Start();
			}
			else
			{
				storageDevice = null;
				StorageDevice.BeginShowSelector( new AsyncCallback( GetStorageDevice ) , null );
			}
			
			return true;
		}
		
		void DumpStorageFiles( string path )
		{
			foreach (string file in Directory.GetFiles(path))
			{
				StreamReader sr = new StreamReader( file , Encoding.UTF8 );
				do
				{
				}
				while ( sr.ReadLine() != null );
				sr.Close();
			}
		}
		
		void AccessStorage()
		{
			try
			{
				IAsyncResult result = storageDevice.BeginOpenContainer( MyGameContainerName , null , null );
				// Blocks the current thread until the container opens, which is why this runs on
				// the selector callback or a worker thread.
				result.AsyncWaitHandle.WaitOne();
				
				StorageContainer container = storageDevice.EndOpenContainer( result );

				string filename = GameInfoFileName;
								
				try
				{
					switch ( StorageAction )
					{
						case "save":
							if ( container.FileExists( filename ) )
							{
								// If the file already exists, delete it before creating a new one.
								container.DeleteFile( filename );
							}
							{
								using ( Stream stream = container.CreateFile( filename ) )
								{
									XmlSerializer serializer = new XmlSerializer( typeof( GameInfo ) );
									serializer.Serialize( stream , targetData );
								}
								
								storageResult = StorageResult.Succeeded;
								
								// The copy of what was written becomes the baseline for the next
								// automatic-save comparison.
								lastTargetData = targetData.Clone();
							}
							break;
						case "load":
							if ( container.FileExists( filename ) )
							{
								// Open the file.
								using ( Stream stream = container.OpenFile( filename , FileMode.Open ) )
								{
									XmlSerializer serializer = new XmlSerializer( typeof( GameInfo ) );
									
									targetData = (GameInfo)serializer.Deserialize( stream );
								}
								
								storageResult = StorageResult.Succeeded;
								
								lastTargetData = targetData.Clone();
							}
							else
							{
								StorageError = "File Not Exist";
								storageResult = StorageResult.FileNotFound;
							}
							break;
					}
					
				}
				catch ( Exception e )
				{
					// A read or write error records its message, and storageResult keeps whatever
					// value it already had; the container is still disposed below.
					StorageError = e.Message;
				}
				
				container.Dispose();
			}
			catch ( Exception )
			{
				
			}

			// After a failure the device is dropped, so automatic saves do nothing until a load or
			// a manual save selects a device again.
			if ( storageResult == StorageResult.Failed ) storageDevice = null;
			StorageBusy = false;
		}
		
		void GetStorageDevice( IAsyncResult result )
		{
			storageDevice = StorageDevice.EndShowSelector( result );
			if ( storageDevice != null && storageDevice.IsConnected )
			{
				// The access runs on the selector's callback thread.
				AccessStorage();
			}
			else
			{
				storageResult = StorageResult.Canceled;
				StorageBusy = false;
			}
		}
	}
}
