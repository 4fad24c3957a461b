/*
 * Drives a device with sense and drive channels over a USB HID handle and captures frames of raw
 * or DAC data into shared global buffers. Every capture method follows one sequence: store the
 * requested data state in Global_Variable.bCDC_DataState, send an initial command through
 * WriteProtocol, poll CheckBusy until the device reports ready, clear a completion flag, request
 * the data, then poll WaitforSpecifiedFlag until that flag turns true or a timeout passes. USB
 * variants issue one read request per frame, while I2C variants issue a series of requests and
 * wait for a per-package flag after each. The open-mode methods capture two frames with different
 * parameters and leave their difference in gai32RawData. Each method returns false at the first
 * failing step, leaving later steps undone and the globals as last set. The remaining classes hold
 * byte and integer constants for report IDs, command codes, device IDs and data states.
 */
using System;

namespace DalnoLix {
	class CDC_Protocol {
		/// <summary>
		/// Starts a session: the hardware setup call is sent with its last argument fixed to false,
		/// and only if it succeeds does CheckBusy wait for the device to report ready; false from
		/// either step is returned as is.
		/// </summary>
		public bool CDC_Initial(ref KK_USB.USBHID UsbHid, string TPLCatagory, bool bolBK_Enable)
		{
			bool bRet = true;

			// Set Engineer Mode 设置为工程模式 & Set_SOP 清 Buffer
			bRet = WriteProtocol.Set_HW_SOP_Initial(ref UsbHid, TPLCatagory, bolBK_Enable, false);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);

			return bRet;
		}

		/// <summary>
		/// Ends a session: engineer mode is set to 0 first, and the I2C slave bridge call is sent
		/// only if that write succeeded, so a failed mode write leaves the bridge call unsent.
		/// </summary>
		public bool CDC_Finish(ref KK_USB.USBHID UsbHid)
		{
			bool bRet = true;

			// 设置成Demo Model
			bRet = WriteProtocol.Set_Engineer_Mode(ref UsbHid, 0);
			if (!bRet)
				return bRet;

			bRet = WriteProtocol.Set_Bridge_I2C_Slave_Disabled(ref UsbHid);
			if (!bRet)
				return bRet;

			return bRet;
		}

		/// <summary>
		/// Get One Complete Frame DAC By MCU - USB
		/// </summary>
		/// <param name="UsbHid"></param>
		/// <returns></returns>
		public bool Get_One_Frame_MC_DAC_USB(ref KK_USB.USBHID UsbHid, byte u8McDAC_Mode)
		{
			bool bRet = true;

			// Any mode other than MC_PDAC, including SC values or zero, falls back to MC_NDAC, so
			// the stored state is always one of the two MC DAC states.
			if (u8McDAC_Mode == TP_Data_State.MC_PDAC) {
				Global.Global_Variable.bCDC_DataState = TP_Data_State.MC_PDAC;
			} else {
				Global.Global_Variable.bCDC_DataState = TP_Data_State.MC_NDAC;
			}
			// Passes the state just stored in the global, so the argument and the global agree
			// when the device is armed.
			bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return bRet;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			// Clearing gbolHaveGetOneFrame before this request means only a frame completed after
			// it can end the wait below; clearing it after the request could erase a completion
			// that had already arrived.
			bRet = WriteProtocol.Read_X_AllPoint_USB(ref UsbHid);
			if (!bRet)
				return bRet;

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			return bRet;
		}

		/// <summary>
		/// Get One Complete Frame DAC By SC -- USB
		/// </summary>
		/// <param name="UsbHid"></param>
		/// <returns></returns>
		public bool Get_One_Frame_SC_DAC_USB(ref KK_USB.USBHID UsbHid, byte u8ScDAC_Mode)
		{
			bool bRet = true;

			// SC captures set bolSC_SelX true before arming; the MC methods never touch it, so it
			// keeps whatever value an earlier call left.
			Global.Global_Variable.bolSC_SelX = true;

			if (u8ScDAC_Mode == TP_Data_State.SC_PDAC) {
				Global.Global_Variable.bCDC_DataState = TP_Data_State.SC_PDAC;
			} else {
				Global.Global_Variable.bCDC_DataState = TP_Data_State.SC_NDAC;
			}
			bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return bRet;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			bRet = WriteProtocol.Read_X_AllPoint_USB(ref UsbHid);
			if (!bRet)
				return bRet;

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			return bRet;
		}

		/// <summary>
		/// Get One Complete Frame DAC By MCU - I2C
		/// </summary>
		/// <param name="UsbHid"></param>
		/// <returns></returns>
		public bool Get_One_Frame_MC_DAC_I2C(ref KK_USB.USBHID UsbHid, byte u8McDAC_Mode)
		{
			bool bRet = true;

			// Same fallback as the USB DAC method: anything but MC_PDAC is stored as MC_NDAC.
			if (u8McDAC_Mode == TP_Data_State.MC_PDAC) {
				Global.Global_Variable.bCDC_DataState = TP_Data_State.MC_PDAC;
			} else {
				Global.Global_Variable.bCDC_DataState = TP_Data_State.MC_NDAC;
			}
			bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
			if (!bRet)
				return false;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return false;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			// Requests the frame in pieces, stepping the remaining count i down by 30: the first
			// pass sends true with 32, middle passes send false with 32, and the pass with 30 or
			// fewer left sends false with i + 2. Example: 10 sense × 8 drive = 80 gives (true,32)
			// at 80, (false,32) at 50 and (false,22) at 20, then i = -10 ends the loop. A total of
			// 30 or less sends only (true,32); a total of 0 sends nothing and leaves only the
			// frame wait.
			for (int i = (Global._SYS_OTHERS.gu8Sense_Ch_NUM) * (Global._SYS_OTHERS.gu8Drive_Ch_NUM); i > 0; i -= 30) {
				// Cleared before each request so the wait at the end of the pass needs a fresh
				// package acknowledgement rather than the previous pass's.
				Global.Global_Variable.gbolHaveGetOnePackage = false;
				if (i == (Global._SYS_OTHERS.gu8Sense_Ch_NUM) * (Global._SYS_OTHERS.gu8Drive_Ch_NUM)) {
					bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, true, 32);
					if (!bRet)
						return false;
				} else {
					if (i > 30) {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, 32);
					} else {
						// i is at most 30 in this branch, so i + 2 is at most 32 and the byte cast
						// never truncates.
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, (byte)(i + 2));
					}
					if (!bRet)
						return false;
				}
				// A timeout on any single package aborts the whole frame and returns false without
				// reaching the final frame wait.
				bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOnePackage);
				if (!bRet)
					return bRet;
			}

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;
			
			return bRet;
		}

		/// <summary>
		/// Get One Complete Frame DAC By SC -- I2C
		/// </summary>
		/// <param name="UsbHid"></param>
		/// <returns></returns>
		public bool Get_One_Frame_SC_DAC_I2C(ref KK_USB.USBHID UsbHid, byte u8ScDAC_Mode)
		{
			bool bRet = true;

			Global.Global_Variable.bCDC_DataState = TP_Data_State.SC_AD_RAW;
			Global.Global_Variable.bolSC_SelX = true;

			if (u8ScDAC_Mode == TP_Data_State.SC_PDAC) {
				Global.Global_Variable.bCDC_DataState = TP_Data_State.SC_PDAC;
			} else {
				Global.Global_Variable.bCDC_DataState = TP_Data_State.SC_NDAC;
			}
			bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return bRet;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			// The SC DAC count is sense plus drive rather than their product; for example 20 + 12
			// = 32 gives (true,32) at 32 and (false,4) at 2.
			for (int i = (Global._SYS_OTHERS.gu8Sense_Ch_NUM + Global._SYS_OTHERS.gu8Drive_Ch_NUM); i > 0; i -= 30) {
				Global.Global_Variable.gbolHaveGetOnePackage = false;
				if (i == (Global._SYS_OTHERS.gu8Sense_Ch_NUM + Global._SYS_OTHERS.gu8Drive_Ch_NUM)) {
					bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, true, 32);
					if (!bRet)
						return bRet;
				} else {
					if (i > 30) {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, 32);
					} else {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, (byte)(i + 2));
					}
					if (!bRet)
						return bRet;
				}
				bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOnePackage);
				if (!bRet)
					return bRet;
			}

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			return bRet;
		}


		/// <summary>
		/// Get One Open Frame - I2C
		/// </summary>
		/// <returns></returns>
		public bool Get_One_Frame_OpenMC_I2C(ref KK_USB.USBHID UsbHid)
		{
			// Captures the open-mode frame twice, first with parameter 6 and then with 20. The
			// first result is copied into gai32RawData1 and gai32RawData is cleared before the
			// second capture, so on success gai32RawData holds second minus first for every cell;
			// a cell reading 1500 in the first capture and 1800 in the second ends as 300. Any
			// failure returns false early, and gai32RawData may then hold a cleared or partial
			// frame.
			bool bRet = true;
			
			// 清除掉Buffer的数据
			Array.Clear(Global.Global_Variable.gai32RawData, 0, Global.Global_Variable.gai32RawData.Length);

			Global.Global_Variable.bCDC_DataState = TP_Data_State.MC_OPEN;
			// No OPEN Mode定义 5402: 偏压 5502: MGM/IRAM/5e08 (Filter 6)/5e58 (OPEN CDC No Filter 1/ 20)
			bRet = WriteProtocol.Set_AllNode_Initial_Parameter(ref UsbHid, Global.Global_Variable.bCDC_DataState, 6);
			if (!bRet)
				return false;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return false;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			// Open frames use sense × drive × 2 as the count; 10 × 8 × 2 = 160 gives six requests
			// at i = 160, 130, 100, 70, 40 and 10, the last with 12.
			for (int i = ((Global._SYS_OTHERS.gu8Sense_Ch_NUM) * (Global._SYS_OTHERS.gu8Drive_Ch_NUM) * 2); i > 0; i -= 30) {
				Global.Global_Variable.gbolHaveGetOnePackage = false;
				if (i == (Global._SYS_OTHERS.gu8Sense_Ch_NUM) * (Global._SYS_OTHERS.gu8Drive_Ch_NUM) * 2) {
					bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, true, 32);
					if (!bRet)
						return false;
				} else {
					if (i > 30) {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, 32);
					} else {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, (byte)(i + 2));
					}
					if (!bRet)
						return false;
				}
				bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOnePackage);
				if (!bRet)
					return bRet;
			}

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			// 复制Buffer的数据至gai32RawData1
			Array.Copy(Global.Global_Variable.gai32RawData, Global.Global_Variable.gai32RawData1, Global.Global_Variable.gai32RawData.Length);

			// 清除掉Buffer的数据
			Array.Clear(Global.Global_Variable.gai32RawData, 0, Global.Global_Variable.gai32RawData.Length);

			// No OPEN Mode定义 5402: 偏压 5502: MGM/IRAM/5e08 (Filter 6)/5e58 (OPEN CDC No Filter 1/ 20)
			bRet = WriteProtocol.Set_AllNode_Initial_Parameter(ref UsbHid, Global.Global_Variable.bCDC_DataState, 20);
			if (!bRet)
				return false;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return false;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			for (int i = ((Global._SYS_OTHERS.gu8Sense_Ch_NUM) * (Global._SYS_OTHERS.gu8Drive_Ch_NUM) * 2); i > 0; i -= 30) {
				Global.Global_Variable.gbolHaveGetOnePackage = false;
				if (i == (Global._SYS_OTHERS.gu8Sense_Ch_NUM) * (Global._SYS_OTHERS.gu8Drive_Ch_NUM) * 2) {
					bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, true, 32);
					if (!bRet)
						return false;
				} else {
					if (i > 30) {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, 32);
					} else {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, (byte)(i + 2));
					}
					if (!bRet)
						return false;
				}
				bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOnePackage);
				if (!bRet)
					return bRet;
			}

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;


			// 计算20filter 减去 6 filter 给 gai32RawData 
			for (int MC_Y = 0; MC_Y < Global.Global_Variable.gu16MaxSupportChannel; MC_Y++) {
				// The difference covers a square of gu16MaxSupportChannel rows and columns, not
				// just the sense × drive area, so both arrays must be at least that size in each
				// dimension.
				for (int MC_X = 0; MC_X < Global.Global_Variable.gu16MaxSupportChannel; MC_X++) {
					Global.Global_Variable.gai32RawData[MC_Y, MC_X] = Global.Global_Variable.gai32RawData[MC_Y, MC_X] - Global.Global_Variable.gai32RawData1[MC_Y, MC_X];
				}
			}
			
			return bRet;
		}

		/// <summary>
		/// Get One Open Frame -- USB
		/// </summary>
		/// <returns></returns>
		public bool Get_One_Frame_OpenMC_USB(ref KK_USB.USBHID UsbHid)
		{
			// Same two-capture difference as the I2C open method, but each capture is a single USB
			// read request. The copy into gai32RawData1 takes gai32RawData.Length elements, so
			// gai32RawData1 needs the same rank and at least that many elements.
			bool bRet = true;
			
			// 清除掉Buffer的数据
			Array.Clear(Global.Global_Variable.gai32RawData, 0, Global.Global_Variable.gai32RawData.Length);

			Global.Global_Variable.bCDC_DataState = TP_Data_State.MC_OPEN;
			// No OPEN Mode定义 5402: 偏压 5502: MGM/IRAM/5e08 (Filter 6)/5e58 (OPEN CDC No Filter 1/ 20)
			bRet = WriteProtocol.Set_AllNode_Initial_Parameter(ref UsbHid, Global.Global_Variable.bCDC_DataState, 6);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return bRet;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			bRet = WriteProtocol.Read_X_AllPoint_USB(ref UsbHid);
			if (!bRet)
				return bRet;

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			// 复制Buffer的数据至gai32RawData1
			Array.Copy(Global.Global_Variable.gai32RawData, Global.Global_Variable.gai32RawData1, Global.Global_Variable.gai32RawData.Length);

			// 清除掉Buffer的数据
			Array.Clear(Global.Global_Variable.gai32RawData, 0, Global.Global_Variable.gai32RawData.Length);

			Global.Global_Variable.bCDC_DataState = TP_Data_State.MC_OPEN;
			// No OPEN Mode定义 5402: 偏压 5502: MGM/IRAM/5e08 (Filter 6)/5e58 (OPEN CDC No Filter 1/ 20)
			bRet = WriteProtocol.Set_AllNode_Initial_Parameter(ref UsbHid, Global.Global_Variable.bCDC_DataState, 20);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return bRet;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			bRet = WriteProtocol.Read_X_AllPoint_USB(ref UsbHid);
			if (!bRet)
				return bRet;

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			// 计算20filter 减去 6 filter 给 gai32RawData 
			for (int MC_Y = 0; MC_Y < Global.Global_Variable.gu16MaxSupportChannel; MC_Y++) {
				for (int MC_X = 0; MC_X < Global.Global_Variable.gu16MaxSupportChannel; MC_X++) {
					Global.Global_Variable.gai32RawData[MC_Y, MC_X] = Global.Global_Variable.gai32RawData[MC_Y, MC_X] - Global.Global_Variable.gai32RawData1[MC_Y, MC_X];
				}
			}
			
			return bRet;
		}

		/// <summary>
		/// Get One Complete Frame By MCU - USB
		/// </summary>
		/// <param name="UsbHid"></param>
		/// <returns></returns>
		public bool Get_One_Frame_MC_USB(ref KK_USB.USBHID UsbHid)
		{
			// Raw MC frame: arms MC_AD_RAW and then asks for the whole frame with one USB request.
			bool bRet = true;

			Global.Global_Variable.bCDC_DataState = TP_Data_State.MC_AD_RAW;
			bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return bRet;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			bRet = WriteProtocol.Read_X_AllPoint_USB(ref UsbHid);
			if (!bRet)
				return bRet;

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			return bRet;
		}

		/// <summary>
		/// Get One Complete Frame By MCU - I2C
		/// </summary>
		/// <param name="UsbHid"></param>
		/// <returns></returns>
		public bool Get_One_Frame_MC_I2C(ref KK_USB.USBHID UsbHid)
		{
			bool bRet = true;

			Global.Global_Variable.bCDC_DataState = TP_Data_State.MC_AD_RAW;
			bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
			if (!bRet)
				return false;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return false;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			// Unlike the MC DAC I2C read, the raw MC count is doubled; 4 × 3 × 2 = 24 is within
			// the first request, so only (true,32) is sent.
			for (int i = ((Global._SYS_OTHERS.gu8Sense_Ch_NUM) * (Global._SYS_OTHERS.gu8Drive_Ch_NUM) * 2); i > 0; i -= 30) {
				Global.Global_Variable.gbolHaveGetOnePackage = false;
				if (i == (Global._SYS_OTHERS.gu8Sense_Ch_NUM) * (Global._SYS_OTHERS.gu8Drive_Ch_NUM) * 2) {
					bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, true, 32);
					if (!bRet)
						return false;
				} else {
					if (i > 30) {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, 32);
					} else {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, (byte)(i + 2));
					}
					if (!bRet)
						return false;
				}
				bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOnePackage);
				if (!bRet)
					return bRet;
			}

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			return bRet;
		}

		/// <summary>
		/// Get One Complete Frame By SC - USB
		/// </summary>
		/// <param name="Catagory"></param>
		/// <param name="UsbHid"></param>
		/// <returns></returns>
		public bool Get_One_Frame_SC_USB(string Catagory, ref KK_USB.USBHID UsbHid)
		{
			// Catagory is compared by exact, case-sensitive string equality; null or any other
			// value skips the extra MC_AD_RAW arming and goes straight to the SC setup.
			bool bRet = true;

			// 5601 / 5603 增加下面语句; 
			//continuous self-cap和 multi-frequency self-cap是在同一个架构下，multi-frequency self cap在做sc前要将rx2020设成全都都回原位
			if (Catagory == "IXBENIX2511" || Catagory == "IXBENIX2510") {
				// For the two listed categories the device is first armed and polled in MC_AD_RAW,
				// and a failure here returns before any SC setup.
				Global.Global_Variable.bCDC_DataState = TP_Data_State.MC_AD_RAW;
				bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
				if (!bRet)
					return bRet;

				// 查询当前系统是否Busy, Busy
				bRet = CheckBusy(ref UsbHid);
				if (!bRet)
					return bRet;
			}

			// The SC state replaces the MC state stored above, so from here on bCDC_DataState is
			// SC_AD_RAW for every category.
			Global.Global_Variable.bCDC_DataState = TP_Data_State.SC_AD_RAW;
			Global.Global_Variable.bolSC_SelX = true;
			bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return bRet;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			bRet = WriteProtocol.Read_X_AllPoint_USB(ref UsbHid);
			if (!bRet)
				return bRet;

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			return bRet;
		}

		/// <summary>
		/// Get One Complete Frame By SC - I2C
		/// </summary>
		/// <param name="Catagory"></param>
		/// <param name="UsbHid"></param>
		/// <returns></returns>
		public bool Get_One_Frame_SC_I2C(string Catagory, ref KK_USB.USBHID UsbHid)
		{
			bool bRet = true;

			// 5601 / 5603 增加下面语句; 
			//continuous self-cap和 multi-frequency self-cap是在同一个架构下，multi-frequency self cap在做sc前要将rx2020设成全都都回原位
			if (Catagory == "IXBENIX2511" || Catagory == "IXBENIX2510") {
				Global.Global_Variable.bCDC_DataState = TP_Data_State.MC_AD_RAW;
				bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
				if (!bRet)
					return bRet;

				// 查询当前系统是否Busy, Busy
				bRet = CheckBusy(ref UsbHid);
				if (!bRet)
					return bRet;
			}

			Global.Global_Variable.bCDC_DataState = TP_Data_State.SC_AD_RAW;
			Global.Global_Variable.bolSC_SelX = true;
			bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return bRet;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			// The count is (sense + drive) × 2; (20 + 12) × 2 = 64 gives requests at i = 64
			// (true,32), 34 (false,32) and 4 (false,6).
			int maxCount = (Global._SYS_OTHERS.gu8Sense_Ch_NUM + Global._SYS_OTHERS.gu8Drive_Ch_NUM) * 2;
			for (int i = maxCount; i > 0; i -= 30) {
				Global.Global_Variable.gbolHaveGetOnePackage = false;
				if (i == maxCount) {
					bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, true, 32);
					if (!bRet) {
						return bRet;
					}
				} else {
					if (i > 30) {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, 32);
					} else {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, (byte)(i + 2));
					}
					if (!bRet) {
						return bRet;
					}
				}

				bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOnePackage);
				if (!bRet)
					return bRet;
			}

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			return bRet;
		}

		/// <summary>
		/// Get One Complete Frame -I2C
		/// </summary>
		/// <param name="u8DataState"></param>
		/// <returns></returns>
		public bool Get_One_Frame_I2C(ref KK_USB.USBHID UsbHid, byte u8DataState)
		{
			// Stores whatever u8DataState the caller passes, unchecked, and sets bolSC_SelX true
			// for every state, MC ones included.
			bool bRet = true;

			Global.Global_Variable.bolSC_SelX = true;
			Global.Global_Variable.bCDC_DataState = u8DataState;
			bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return bRet;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			// The count here is sense + drive, whatever u8DataState is passed in.
			int maxCount = (Global._SYS_OTHERS.gu8Sense_Ch_NUM + Global._SYS_OTHERS.gu8Drive_Ch_NUM);
			for (int i = maxCount; i > 0; i -= 30) {
				Global.Global_Variable.gbolHaveGetOnePackage = false;
				if (i == maxCount) {
					bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, true, 32);
					if (!bRet)
						return bRet;
				} else {
					if (i > 30) {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, 32);
					} else {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, (byte)(i + 2));
					}
					if (!bRet)
						return bRet;
				}
				bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOnePackage);
				if (!bRet)
					return bRet;
			}
			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			return bRet;
		}

		/// <summary>
		/// Get One Complete Frame - USB
		/// </summary>
		/// <param name="u8DataState"></param>
		/// <returns></returns>
		public bool Get_One_Frame_USB(ref KK_USB.USBHID UsbHid, byte u8DataState)
		{
			// USB counterpart of Get_One_Frame_I2C: same state handling, but a single read request
			// replaces the packet loop, so the channel counts never enter this method.
			bool bRet = true;

			Global.Global_Variable.bolSC_SelX = true;
			Global.Global_Variable.bCDC_DataState = u8DataState;
			bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return bRet;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			bRet = WriteProtocol.Read_X_AllPoint_USB(ref UsbHid);
			if (!bRet)
				return bRet;

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			return bRet;
		}

		/// <summary>
		///  Get One Complete Frame - USB
		/// </summary>
		/// <param name="u8DataState"></param>
		/// <returns></returns>
		public bool Get_One_Frame_MC_USB(ref KK_USB.USBHID UsbHid, byte u8DataState)
		{
			// Takes the state from the caller like Get_One_Frame_USB, but leaves bolSC_SelX
			// unchanged.
			bool bRet = true;

			Global.Global_Variable.bCDC_DataState = u8DataState;
			bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return bRet;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			bRet = WriteProtocol.Read_X_AllPoint_USB(ref UsbHid);
			if (!bRet)
				return bRet;

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			return bRet;
		}

		/// <summary>
		/// Get One Complete Frame - I2C
		/// </summary>
		/// <param name="u8DataState"></param>
		/// <returns></returns>
		public bool Get_One_Frame_MC_I2C(ref KK_USB.USBHID UsbHid, byte u8DataState)
		{
			// I2C form of the caller-state MC read; it also leaves bolSC_SelX unchanged.
			bool bRet = true;

			Global.Global_Variable.bCDC_DataState = u8DataState;
			bRet = WriteProtocol.Set_AllNode_Initial(ref UsbHid, Global.Global_Variable.bCDC_DataState);
			if (!bRet)
				return false;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return false;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			// The count is sense x drive, not x2, whatever u8DataState is passed in.
			for (int i = ((Global._SYS_OTHERS.gu8Sense_Ch_NUM) * (Global._SYS_OTHERS.gu8Drive_Ch_NUM)); i > 0; i -= 30) {
				Global.Global_Variable.gbolHaveGetOnePackage = false;
				if (i == (Global._SYS_OTHERS.gu8Sense_Ch_NUM) * (Global._SYS_OTHERS.gu8Drive_Ch_NUM)) {
					bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, true, 32);
					if (!bRet)
						return false;
				} else {
					if (i > 30) {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, 32);
					} else {
						bRet = WriteProtocol.Read_X_AllPoint_I2C(ref UsbHid, false, (byte)(i + 2));
					}
					if (!bRet)
						return false;
				}
				bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOnePackage);
				if (!bRet)
					return bRet;
			}

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			return bRet;
		}

		/// <summary>
		/// Get Far Near Node -- USB
		/// </summary>
		/// <returns></returns>
		public bool Get_FarNear_Node(ref KK_USB.USBHID UsbHid)
		{
			// Uses its own initial and read commands instead of the all-node ones, but keeps the
			// same busy check and gbolHaveGetOneFrame handshake.
			bool bRet = true;

			Global.Global_Variable.bCDC_DataState = TP_Data_State.Far_Near_Nodes;
			bRet = WriteProtocol.Set_FarNearNode_Initial(ref UsbHid);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return bRet;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			bRet = WriteProtocol.Read_FarNear_Node(ref UsbHid);
			if (!bRet)
				return bRet;

			// Wait Have Get One Frame
			bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			return bRet;
		}

		/// <summary>
		///  Get Smallest DeltaC -- USB
		/// </summary>
		/// <returns></returns>
		public bool Get_Smallest_DeltaC(ref KK_USB.USBHID UsbHid, Int32 FrameCnt)
		{
			// FrameCnt goes straight to the initial command with no range check here; the state is
			// set to Min_DeltaC before arming.
			bool bRet = true;

			Global.Global_Variable.bCDC_DataState = TP_Data_State.Min_DeltaC;
			bRet = WriteProtocol.Set_Smallest_DeltaC_Initial(ref UsbHid, FrameCnt);
			if (!bRet)
				return bRet;

			// 查询当前系统是否Busy, Busy
			bRet = CheckBusy(ref UsbHid);
			if (!bRet)
				return bRet;

			// 刚开始时，不能读取数据
			Global.Global_Variable.gbolHaveGetOneFrame = false;

			bRet = WriteProtocol.Read_MinDeltaC(ref UsbHid);
			if (!bRet)
				return bRet;

			// Wait Have Get One Frame
            bRet = WaitforSpecifiedFlag(ref Global.Global_Variable.gbolHaveGetOneFrame);
			if (!bRet)
				return bRet;

			return bRet;
		}

		/// <summary>
		/// Check InterFace Busy
		/// </summary>
		/// <param name="UsbHid"></param>
		/// <returns></returns>
		public bool CheckBusy(ref KK_USB.USBHID UsbHid)
		{
			// Polls the device status until it reports 0x50 or SystemBusyTimeOut milliseconds
			// pass, waiting 5000 µs between attempts. A failed status query breaks out at once;
			// any exit without 0x50 returns false, even when every query succeeded.
			bool bRet = true;
            // TickCount counts milliseconds; subtracting the start value stays correct across its
            // wrap-around under C#'s default unchecked arithmetic.
            int s32EnterCheckBusyTime = System.Environment.TickCount;
			do {
                // Reset before each query so only a status written by this query, not a 0x50 left
                // from an earlier call, can end the loop.
                Global.Global_Variable.gbSystemBusyCheck = 0x00;
				bRet = WriteProtocol.Get_System_Status(ref UsbHid);
				if (!bRet) {
					break;
				} else {
                    // The delay is skipped once the device is ready, so a ready device costs one
                    // query and no wait.
                    if (Global.Global_Variable.gbSystemBusyCheck != 0x50) {
                        Global.Global_Function.Delay_us(5000);
                    }
				}
            } while (Global.Global_Variable.gbSystemBusyCheck != 0x50 && (System.Environment.TickCount - s32EnterCheckBusyTime) < Global.Global_Variable.SystemBusyTimeOut);

            // Also covers the timeout exit, where the last query succeeded and bRet is still true.
            if (Global.Global_Variable.gbSystemBusyCheck != 0x50) {
                bRet = false;
			}
			return bRet;
		}

		/// <summary>
		/// Wait For Status Change
		/// </summary>
		/// <param name="flag"></param>
		/// <returns></returns>
		private bool WaitforSpecifiedFlag(ref bool flag)
		{
            // Waits in 10 µs delays until the referenced flag is true or ReadTimeOut milliseconds
            // pass, and returns the flag itself as the result. It only reads the flag, so it
            // succeeds only if other code sets that global to true during the wait; the do-while
            // always runs at least one delay, even when the flag is already true.
            int s32EnterCheckStatusTime = System.Environment.TickCount;

			do {
				Global.Global_Function.Delay_us(10);
            } while (flag != true && (System.Environment.TickCount - s32EnterCheckStatusTime) < Global.Global_Variable.ReadTimeOut);

			return flag;
		}

		private Read_Protocol ReadProtocol = new Read_Protocol();
		/// <summary>
		/// Built once per CDC_Protocol instance from the global write and read buffers, so every
		/// method of an instance sends through the same protocol object.
		/// </summary>
		private Write_Protocol WriteProtocol = new Write_Protocol(ref Global.Global_Variable.gabWriteBuffer, ref Global.Global_Variable.gabReadBuffer);
	}

	class ReportID {
		public const byte EngineerID = 0x03;
		public const byte DebugModeID = 0x05;
	}

	class CommandHeader {
		public const byte TP_Command = 0xA3;
		public const byte I2CError = 0xF0;
	}

	class TPCommandCode {
		public const byte PanelInformation = 0x20;
		public const byte DataInfo = 0x25;
		public const byte SystemBusy = 0x80;
		public const byte ReadAllNode = 0xE6;
		public const byte CDCInitial = 0xF3;
		public const byte HWTuning = 0xFA;
		public const byte ProtocolVersion = 0x42;
		public const byte CoreVersion = 0x43;
		public const byte MCU_Kernel_Ver = 0x61;
		public const byte Set_DAC = 0xFB;
	}

	/// <summary>
	/// USB and I2C share one VID and differ in PID and usage. The usages are int because 0xFF00 is
	/// above Int16's maximum of 0x7FFF.
	/// </summary>
	class IXBENIX_USB_Parameters {
		public const Int16 IXBENIX_USB_VID = 0x222A;
		public const Int16 IXBENIX_USB_PID = 0x0001;
		public const Int16 IXBENIX_I2C_VID = 0x222A;
		public const Int16 IXBENIX_I2C_PID = 0x0003;

		public const int IXBENIX_USB_USAGE = 0xFF00;
		public const int IXBENIX_I2C_USAGE = 0x0001;
	}

	/// <summary>
	/// The four DAC states, Far_Near_Nodes and Min_DeltaC are mutable static fields rather than
	/// const, so they cannot serve as switch case labels. MC_OPEN equals MC_OPEN_RAW, MC_AD_RAW
	/// equals MC_RAW_BIT and SC_AD_RAW equals SC_RAW_BIT, so comparisons cannot tell those pairs
	/// apart.
	/// </summary>
	class TP_Data_State {
		public static byte MC_PDAC = 0x20;    // Positive DAC
		public static byte MC_NDAC = 0x21;    // Negative DAC
		public static byte SC_PDAC = 0x22;    // Positive DAC
		public static byte SC_NDAC = 0x23;    // Negative DAC

		public const byte MC_OPEN = 0x0C;
		public const byte MC_OPEN_RAW = 0x0C;
		public const byte MC_AD_RAW = 0x01;
		public const byte SC_AD_RAW = 0x04;

		public const byte MC_RAW_BIT = 0x01;
		public const byte MC_BG_BIT = 0x02;
		public const byte MC_BG_RAW_BIT = 0x03;

		public const byte SC_RAW_BIT = 0x04;
		public const byte SC_BG_BIT = 0x05;
		public const byte SC_BG_RAW_BIT = 0x06;

		// For Far Near Node Used
		public static byte Far_Near_Nodes = 0x10;
		// For Deaute SelfC Used
		public static byte Min_DeltaC = 0x11;
	}

	/// <summary>
	/// Both values are single bits, so each can be tested within one byte by a bitwise AND,
	/// independently of the other.
	/// </summary>
	class TP_Data_Info {
		public const byte TUNING_SUPPORT = 0x80;
		public const byte SELF_SUPPORT = 0x08;
	}
}
