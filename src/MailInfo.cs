/*
 * Holds one recipient's mail settings: an address kept in the form produced by
 * Encrypt.EncryptString, a title footer, two title flags, and an int whose bits mark which
 * services send to this recipient. setAddress and getAddress convert the address on the way in and
 * out.
 */
namespace SimpleLogger
{
	public class MailInfo{
		private string _Address;
		private string _TitleFooter;
		private bool _IncludeFunction;
		private bool _IncludeContent;
		/// <summary>
		/// Bit i set means service i is enabled; 0 means no service is enabled.
		/// </summary>
		private int _Enables;
		
		public MailInfo(){
			_Address = "";
			_TitleFooter = "";
		}

		public string Address{
			get{ return _Address; }
			set{ _Address = value; }
		}
		public string TitleFooter{
			get{ return _TitleFooter; }
			set{ _TitleFooter = value; }
		}
		public int Enables{
			get{ return _Enables; }
			set{ _Enables = value; }
		}
		public bool IncludeFunction{
			get{ return _IncludeFunction; }
			set{ _IncludeFunction = value; }
		}
		public bool IncludeContent{
			get{ return _IncludeContent; }
			set{ _IncludeContent = value; }
		}

		public void setAddress(string add){
			// Address reads and writes the stored form unchanged, so plain text must go through
			// this pair.
			_Address = Encrypt.EncryptString(add);
		}
		public string getAddress(){
			return Encrypt.DecryptString(_Address);
		}
		
		//serviceのインデックスとenableのビット値が同じ
		public bool getEnable(int index){
			// Index 2 tests bit value 4, so with Enables 5 (binary 101) indexes 0 and 2 are
			// enabled.
			return (_Enables & (1<<index)) != 0;
		}
		public void setEnable(int index,bool enable){
			if(enable){
				_Enables |= (1<<index);
			}else{
				_Enables &= (~(1<<index));
			}
		}
	}
}
