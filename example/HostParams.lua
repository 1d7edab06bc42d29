-- The parameter script a host program hands the layer parameter editor: the settings and the
-- layers at 0 to 6, two of them used, with the cut-film table last. Pressures are percentages of
-- the gas's maximum (GasInfos: index-name-max); the editor converts them on opening, since the
-- cut-film table carries no Version yet.
Params = {
	DialogTitle = "图层参数",
	EditMode = 0,
	StartAction = 0,
	TimeUnit = "ms",
	VelocityUnit = "mm/s",
	AccelerationUnit = "mm/s^2",
	PressureUnit = "bar",
	Colors = "255-65280-16711680-65535-16711935-16776960-0",
	GasInfos = "0-Air-10;1-Nitrogen-25;2-Oxygen-5;",
	FocusInfos = "true;10;-10;",
	PlatformType = 1,
	OutsideCutHeight = 5,
	EditSingleLayerParams = false,
	LayerParams = {
		[0] = {
			Index = 0, Name = "大图形", IsUsed = true, Enabled = true, CutFilmEnabled = false, HighSpeedMicroJoinEnabled = false, Remark = "",
			Cut = { Speed = 3000, Power = 2000, Frequency = 5000, DutyCycle = 100, Gas = 1, Pressure = 60, FollowHeight = 0.8 },
			Arris = { Power = 1500, Speed = 1000, Pressure = 40 },
			Punch = {
				Type = 1, PrePunchEnabled = false,
				[0] = { Power = 1500, Gas = 2, Pressure = 50, Height = 4, Delay = 300, LaserOffGasOnType = 0, LaserOffGasOnPressure = 30 },
				[1] = { Power = 1800, Gas = 2, Pressure = 50, Height = 2, Delay = 200, LaserOffGasOnType = 0, LaserOffGasOnPressure = 30 },
			},
		},
		[1] = {
			Index = 1, Name = "中图形", IsUsed = true, Enabled = true, CutFilmEnabled = false, HighSpeedMicroJoinEnabled = false, Remark = "",
			Cut = { Speed = 2000, Power = 1500, Frequency = 5000, DutyCycle = 100, Gas = 1, Pressure = 60, FollowHeight = 0.8 },
			Arris = { Power = 1500, Speed = 1000, Pressure = 40 },
			Punch = {
				Type = 2, PrePunchEnabled = false,
				[0] = { Power = 1500, Gas = 2, Pressure = 50, Height = 4, Delay = 300, LaserOffGasOnType = 0, LaserOffGasOnPressure = 30 },
				[1] = { Power = 1800, Gas = 2, Pressure = 50, Height = 2, Delay = 200, LaserOffGasOnType = 0, LaserOffGasOnPressure = 30 },
			},
		},
		[2] = { Index = 2, Name = "小图形", IsUsed = false, Enabled = true, CutFilmEnabled = false, HighSpeedMicroJoinEnabled = false, Punch = { PrePunchEnabled = false } },
		[3] = { Index = 3, Name = "L1", IsUsed = false, Enabled = true, CutFilmEnabled = false, HighSpeedMicroJoinEnabled = false, Punch = { PrePunchEnabled = false } },
		[4] = { Index = 4, Name = "L2", IsUsed = false, Enabled = true, CutFilmEnabled = false, HighSpeedMicroJoinEnabled = false, Punch = { PrePunchEnabled = false } },
		[5] = { Index = 5, Name = "L3", IsUsed = false, Enabled = true, CutFilmEnabled = false, HighSpeedMicroJoinEnabled = false, Punch = { PrePunchEnabled = false } },
		[6] = { Index = 6, Name = "打标", IsUsed = false, Enabled = true, CutFilmEnabled = false, HighSpeedMicroJoinEnabled = false, Punch = { PrePunchEnabled = false } },
		[7] = {
			CutFilmType = 1, Enabled = true, Remark = "",
			Punch = { PrePunchEnabled = false },
			Cut = { Speed = 8000, Power = 300, Gas = 0, Pressure = 40 },
		},
	},
}
